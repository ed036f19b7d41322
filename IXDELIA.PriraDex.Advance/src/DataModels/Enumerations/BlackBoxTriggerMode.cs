/*
 * Black box trigger settings. BlackBoxTriggerMode is 0 for no trigger, followed by alarm codes
 * grouped by source: DSP alarms from 1 to 101, EtherCAT alarms 112 to 119, and effector alarms 129
 * to 131 plus 240. BlackBoxTriggerWay chooses off, continuous or single triggering.
 */
namespace IXDELIA.PriraDex.Advance.DataModels.Enumerations
{
    public enum BlackBoxTriggerMode
    {
        /// <summary>
        /// Zero is also the enum's default, so an unset BlackBoxTriggerMode field reads as Any.
        /// </summary>
        Any = 0, //无触发模式

        #region   DSP报警黑匣子模式

        Paracorrupt = 1,    //参数损坏
        MotorOverSpeed = 3,     //电机过速
        Overload = 4,     //过载
        PositiondevCountOver = 5,      //位置偏差计数器溢出
        PositiondevPulseOver = 6,       //位置偏差脉冲溢出
        EletronicGearOrPulseFre = 7,         //电子齿轮或指令脉冲频率错误
        FirChannCurrentFaulty = 8,        //第一通道电流检测电路故障
        SecChannCurrentFaulty = 9,        //第二通道电流检测电路故障
        Overcurrent = 18,     //过流
        Overvoltage = 19,     //过压
        Undervoltage = 20,         //母线欠压
        Theregenerationresistanceisdamaged = 21,        //再生制动电阻损坏
        Abnormalregeneration = 22,       //再生制动异常
        Moduleoverheating = 24,     //模块过热
        Overloadofchargingresistor = 26,          //充电电阻过载
        DBbrakingcircuitisdamaged = 27,         //DB制动电路损坏
        /// <summary>
        /// This member is declared out of numeric order: 32 sits between 27 and 29. The values also
        /// have gaps, so neither list position nor adding one gives the next code.
        /// </summary>
        Phaselossofmaincircuitpowerline = 32,        //主电路动力线缺相
        Tempsensordisconnection = 29,            //温度传感器断线
        Mainelectricchargingcircuitfault = 30,      //主电充电电路故障
        Shortcircuittoground = 31,            //U、V、W线间短路或对地短路
        Maincircuitpowerwiringerror = 36,             //主电路动力线接线错误
        Controlpanelcommunicationtimeout = 55,       //控制面板通讯超时关闭
        Motorpowerdoesnotmatchdriverpower = 66,         //电机功率与驱动器功率不匹配
        Wrongencodertype = 67,              //编码器类型错误
        Multiturndataerror = 69,             //多圈数据异常
        Multiturndataoverflow = 70,          //多圈数据溢出
        Batteryvoltageofabsoluteencoderistoolow = 71,     //绝对值编码器电池电压过低
        Absoluteencoderbatteryvoltageundervoltage = 72,       //绝对值编码器电池电压欠压
        Multiturnorsingleturndataabnormalityisdetected = 73,   //检测到多圈或单圈数据异常
        Encoderdisconnection = 80,            //编码器断线
        Absoluteencoderoverspeeddetection = 81,       //绝对值编码器超速检测
        Internalerrorofencoder = 82,           //编码器内部错误
        Encodersingleturninformationerror = 83,         //编码器单圈信息错误
        Errorincheckbitandcutoffbitinencodercontroldomain = 84,     //编码器控制域校验位和截止位错误
        EncoderzoneIphaseinformationisnullorerror = 88,       //编码器区I相信息为空或错误
        Encodermotorbodyandotherinformationareemptyorwrong = 89,  //编码器电机本体及其他信息为空或错误
        /// <summary>
        /// Declared after 89 although its value is 74. Enum.GetValues returns members sorted by
        /// value, not in this listed order.
        /// </summary>
        Encodertemperatureistoohigh = 74,   //编码器温度过高
        /// <summary>
        /// This is the highest DSP code. The EtherCAT group starts at 112, so 102 to 111 are
        /// unused.
        /// </summary>
        Positionoverflowalarm = 101,           //脚位溢出报警

        #endregion

        #region ECAT报警黑匣子模式

        DCsynchronizationerror = 112,		// DC同步错误
        SMEventsynchronizationeventtooearly = 113,		// SM事件同步事件过早
        EtherCATprocessorinternalerror = 115,		// EtherCAT处理器内部错误
        ErrorinsettingcycleinpositionCubicinterpolationalgorithm = 116,		// 位置三次内插运算中周期设置错误
        Errorinsynchronizationcyclesetting = 117,		// 同步周期设定下警告
        Accelerationobjectissetto0inPPPVmode = 118,		// PP、PV模式下加减速度对象设置为0
        OPmodeprocessdatawatchdogcommunicationtimeout = 119,		// OP模式下过程数据看门狗通信超时

        #endregion
        #region 效应器的报警黑匣子模式

        MotorUVWwiringerror = 129,		// 电机UVW接线错误
        Motortypemismatch = 130,		// 电机类型不符
        Abnormalmotoroperation = 131,		// 电机运行异常
        /// <summary>
        /// 240 stands apart from the 129 to 131 effector range.
        /// </summary>
        Programinternallogicexception = 240,        //程序内逻辑异常
        #endregion
    }

    /// <summary>
    /// Members are declared from 2 down to 0. Close is 0, so an unset field of this type means
    /// triggering is off.
    /// </summary>
    public enum BlackBoxTriggerWay
    {
        SingleTrigger = 2, //单次触发
        ContinuousTrigger = 1, //连续触发
        Close = 0,//关闭
    }
}
