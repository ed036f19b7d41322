/*
 * Holds the register addresses used for each servo function, plus a few plain counts and bare
 * addresses, laid out for XmlSerializer under the root element ServoAddresses. The constructor
 * fills in built-in defaults. When the class is deserialized, XmlSerializer runs the parameterless
 * constructor first, and each element present in the XML then replaces its property, so absent
 * elements keep these defaults. Commands are grouped by a name prefix per function, such as Alarm,
 * Jog or Oscilloscope, and several groups reuse one address through separate Command objects. A
 * few properties get no default and stay null unless the XML supplies them.
 */
using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    /// <summary>
    /// The file's root element must be named ServoAddresses, not ServoCommands, or XmlSerializer
    /// rejects the file when deserializing.
    /// </summary>
    [XmlRoot("ServoAddresses")]
    public class ServoCommands
    {
        /// <summary>
        /// Every default is a fresh Command, so two properties with equal addresses never share one
        /// object. An XML element for a Command property is read into a new Command, so flags set
        /// here, such as NeedOffset, do not carry over to it unless the element sets them too.
        /// </summary>
        public ServoCommands()
        {
            // All four alarm commands set NeedOffset. Reading the current alarm uses 2071 and the
            // history start uses 2033, while the two clear actions sit side by side at 4129 and
            // 4130.
            Alarm_CurrentAlarmCommand = new Command
            {
                Address = 2071,
                NeedOffset = true
            };
            Alarm_HistoryAlarmsStartCommand = new Command
            {
                Address = 2033,
                NeedOffset = true
            };
            Alarm_ClearHistoryAlarmCommand = new Command
            {
                Address = 4129,
                NeedOffset = true
            };
            Alarm_ClearCurrentAlarmCommand = new Command
            {
                Address = 4130,
                NeedOffset = true
            };

            // Only this command and StaticInertiaDetection_CheckFor40MotorCommand set a DataType
            // here, Binary here and Hex there. BitNumber is set only here, on
            // Oscilloscope_MotorPowerLevelCommand and on
            // StaticInertiaDetection_CheckFor40MotorCommand.
            ControlMode_ControlModeCommand = new Command
            {
                Address = 5,
                BitNumber = 1,
                DataType = Enumerations.DataType.Binary,
                NeedOffset = true
            };
            // The input and output configuration addresses interleave. Inputs use 509, 510, 516
            // and 517, while output 1 takes 511, between them, and output 2 takes 528.
            Di_Config1Command = new Command
            {
                Address = 509,
                NeedOffset = true
            };
            Di_Config2Command = new Command
            {
                Address = 510,
                NeedOffset = true
            };
            Di_Config3Command = new Command
            {
                Address = 516,
                NeedOffset = true
            };
            Di_Config4Command = new Command
            {
                Address = 517,
                NeedOffset = true
            };
            Do_Config1Command = new Command
            {
                Address = 511,
                NeedOffset = true
            };
            Do_Config2Command = new Command
            {
                Address = 528,
                NeedOffset = true
            };
            // Unlike the groups around them, the two encoder-clear commands leave NeedOffset
            // unset, so they carry whatever Command defaults it to.
            EncoderSetting_ClearEncoderAlarmCommand = new Command
            {
                Address = 4160
            };
            EncoderSetting_ClearEncoderMultiTurnDataCommand = new Command
            {
                Address = 4161
            };
            // This is a plain number rather than an Command, so in XML it is a bare
            // integer element with no address flags.
            Fft_SampleObjectInstance = 2336;
            // 8192 is also the default of MechanicalFeatures_DataStartCommand. The two are
            // separate objects, so an XML entry for one leaves the other at 8192.
            Fft_SampleBufferCommand = new Command
            {
                Address = 8192
            };
            // A plain count stored as int, like the other properties that are not a Command. Its
            // 1000 equals Oscilloscope_PointsCountPerChannel, but nothing here ties the two values
            // together.
            Fft_SampleDataCountFft = 1000;
            // The jog commands take 4131 to 4133 in the order enable, run, reverse run, and the
            // speed feedback is read from 2054. All four set NeedOffset.
            Jog_RunCommand = new Command
            {
                Address = 4132,
                NeedOffset = true
            };
            Jog_ReverseRunCommand = new Command
            {
                Address = 4133,
                NeedOffset = true
            };
            Jog_ServoEnableCommand = new Command
            {
                Address = 4131,
                NeedOffset = true
            };
            Jog_SpeedFeedbackCommand = new Command
            {
                Address = 2054,
                NeedOffset = true
            };
            // No ManualParametersTuning command sets NeedOffset. The test setup spans 4352 to
            // 4364, and no command here uses 4360. The sample time and count sit apart at 4368 and
            // 4369.
            ManualParametersTuning_EnterOrExitTestModeCommand = new Command
            {
                Address = 4364
            };
            ManualParametersTuning_StartOrStopTestCommand = new Command
            {
                Address = 4363
            };
            ManualParametersTuning_TestCommandWaveCommand = new Command
            {
                Address = 4352
            };
            // Here the high-order word has the lower address, 4353 against 4354 for the low word.
            // The oscilloscope trigger threshold pair is the other way round, high 4149 and low
            // 4148, so code that splits a value into high and low words must not assume one layout
            // for both.
            ManualParametersTuning_TravelDistanceHighOrderCommand = new Command
            {
                Address = 4353
            };
            ManualParametersTuning_TravelDistanceLowOrderCommand = new Command
            {
                Address = 4354
            };
            ManualParametersTuning_SpeedCommand = new Command
            {
                Address = 4355
            };
            ManualParametersTuning_AcceleratedSpeedCommand = new Command
            {
                Address = 4356
            };
            ManualParametersTuning_FrequencyCommand = new Command
            {
                Address = 4357
            };
            ManualParametersTuning_RepeatTimesCommand = new Command
            {
                Address = 4358
            };
            ManualParametersTuning_StepwiseTimeCommand = new Command
            {
                Address = 4359
            };
            ManualParametersTuning_StopTimeCommand = new Command
            {
                Address = 4362
            };
            ManualParametersTuning_IsOneWayCommand = new Command
            {
                Address = 4361
            };
            ManualParametersTuning_SampleVelocityFeedbackCommand = new Command
            {
                Address = 2320
            };
            ManualParametersTuning_SampleVelocitySettingCommand = new Command
            {
                Address = 2344
            };
            ManualParametersTuning_SamplePositionFeedbackCommand = new Command
            {
                Address = 2326
            };
            ManualParametersTuning_SamplePositionSettingCommand = new Command
            {
                Address = 2330
            };
            ManualParametersTuning_SampleCountCommand = new Command
            {
                Address = 4369
            };
            ManualParametersTuning_SampleTimeCommand = new Command
            {
                Address = 4368
            };
            ManualParametersTuning_SampleCountOneTime = 96;

            // The twelve MechanicalFeatures configuration commands cover 4896 to 4907 with no
            // gaps. They are assigned and declared in a different order from their addresses: for
            // example, 4896 is ServoOnOrOff, 4897 is StartOrStopFunction and 4898 is SettingMode.
            MechanicalFeatures_SettingModeConfigCommand = new Command
            {
                Address = 4898
            };
            // A bare address stored as int rather than a Command. Its 2340 lies between the
            // ManualParametersTuning sample addresses 2330 and 2344.
            MechanicalFeatures_SampleObjectConfigData = 2340;
            MechanicalFeatures_ServoOnOrOffConfigCommand = new Command
            {
                Address = 4896
            };
            MechanicalFeatures_AmplitudeConfigCommand = new Command
            {
                Address = 4899
            };
            MechanicalFeatures_OffsetConfigCommand = new Command
            {
                Address = 4900
            };
            MechanicalFeatures_FreqDataU13OrderCommand = new Command
            {
                Address = 4901
            };
            MechanicalFeatures_FreqDataY13OrderCommand = new Command
            {
                Address = 4902
            };
            MechanicalFeatures_FreqDataY14OrderCommand = new Command
            {
                Address = 4903
            };
            MechanicalFeatures_EtfeOrderCommand = new Command
            {
                Address = 4904
            };
            MechanicalFeatures_SampleFrequencyCommand = new Command
            {
                Address = 4905
            };
            MechanicalFeatures_LowFreqTnCommand = new Command
            {
                Address = 4906
            };
            MechanicalFeatures_HighFreqTnCommand = new Command
            {
                Address = 4907
            };
            MechanicalFeatures_StartOrStopFunctionConfigCommand = new Command
            {
                Address = 4897
            };
            MechanicalFeatures_DataStartCommand = new Command
            {
                Address = 8192
            };

            // The oscilloscope read-control commands take 4673 to 4675. They follow directly after
            // Oscillscope_SampleObjectDataTypeAddress at 4672, which is kept as a bare number
            // rather than a Command.
            Oscilloscope_StartOffsetCommand = new Command
            {
                Address = 4673
            };
            Oscilloscope_DataReadCountCommand = new Command
            {
                Address = 4674
            };
            Oscilloscope_RealDataCountCommand = new Command
            {
                Address = 4675
            };

            // Sizes are kept as plain ints. Oscilloscope_ChannelsCount of 8 equals the number of
            // Oscilloscope_SampleParameter commands, 0 through 7.
            MechanicalFeatures_SampleDataCount = 16384;
            MechanicalFeatures_PointsCountOneTime = 32;
            Oscilloscope_PointsCountOneTime = 24;
            Oscilloscope_ChannelsCount = 8;
            // Typed uint, unlike the other plain numbers, so a negative value in the XML makes
            // deserialization fail instead of loading.
            Oscillscope_SampleObjectDataTypeAddress = 4672;
            Oscilloscope_PointsCountPerChannel = 1000;
            // 4098 is the default for four commands: this one and the CheckIfDataAvailable
            // commands of ReferenceOffsetAdjustment, SearchPhaseOrigin and StaticInertiaDetection.
            // Each is its own object, so overriding one in XML leaves the others at 4098.
            Oscilloscope_CheckIfDataAvailableCommand = new Command
            {
                Address = 4098
            };
            // Parameters 0 and 1 take 4145 and 4146, then parameters 2 to 7 take 4151 to 4156. The
            // gap from 4147 to 4150 holds trigger mode, the low and high threshold words and the
            // sample period.
            Oscilloscope_SampleParameter0Command = new Command
            {
                Address = 4145
            };
            Oscilloscope_SampleParameter1Command = new Command
            {
                Address = 4146
            };
            Oscilloscope_SampleParameter2Command = new Command
            {
                Address = 4151
            };
            Oscilloscope_SampleParameter3Command = new Command
            {
                Address = 4152
            };
            Oscilloscope_SampleParameter4Command = new Command
            {
                Address = 4153
            };
            Oscilloscope_SampleParameter5Command = new Command
            {
                Address = 4154
            };
            Oscilloscope_SampleParameter6Command = new Command
            {
                Address = 4155
            };
            Oscilloscope_SampleParameter7Command = new Command
            {
                Address = 4156
            };
            Oscilloscope_SamplePeriodCommand = new Command
            {
                Address = 4150
            };
            Oscilloscope_DataStartCommand = new Command
            {
                Address = 4480
            };
            Oscilloscope_StartOrStopCommand = new Command
            {
                Address = 4144
            };
            Oscilloscope_TriggerModeCommand = new Command
            {
                Address = 4147,
            };
            Oscilloscope_TriggerThresholdHighOrderCommand = new Command
            {
                Address = 4149,
            };
            Oscilloscope_TriggerThresholdLowOrderCommand = new Command
            {
                Address = 4148,
            };
            // The second threshold pair defaults to the same 4149 and 4148 as the first pair. The
            // two pairs differ only if the XML sets them apart.
            Oscilloscope_TriggerThresholdHighOrder2Command = new Command
            {
                Address = 4149
            };
            Oscilloscope_TriggerThresholdLowOrder2Command = new Command
            {
                Address = 4148
            };
            // 840 with BitNumber 2 is also the default of
            // StaticInertiaDetection_CheckFor40MotorCommand, which also sets DataType Hex and
            // NeedOffset. This command leaves both of those at Command's defaults.
            Oscilloscope_MotorPowerLevelCommand = new Command
            {
                Address = 840,
                BitNumber = 2
            };
            Oscilloscope_RatedCurrentIntensityCommand = new Command
            {
                Address = 845,
            };
            // Only ResetToDefault sets NeedOffset in this group. The range read uses three
            // consecutive addresses: 4099 to request, 4100 for the maximum and 4101 for the
            // minimum. The properties below declare the minimum before the maximum.
            Parameter_ResetToDefaultCommand = new Command
            {
                Address = 4181,
                NeedOffset = true
            };
            Parameter_RequestToReadRangeCommand = new Command
            {
                Address = 4099
            };
            Parameter_ReadMaximumCommand = new Command
            {
                Address = 4100
            };
            Parameter_ReadMinimumCommand = new Command
            {
                Address = 4101
            };
            // Velocity and torque each have a read address and a start/stop address, and the two
            // quantities sit one apart: velocity uses 2043 and 4178, torque uses 2044 and 4179.
            // None of these sets NeedOffset.
            ReferenceOffsetAdjustment_CheckIfDataAvailableCommand = new Command
            {
                Address = 4098
            };
            ReferenceOffsetAdjustment_ReadTorqueReferenceOffsetCommand = new Command
            {
                Address = 2044
            };
            ReferenceOffsetAdjustment_ReadVelocityReferenceOffsetCommand = new Command
            {
                Address = 2043
            };
            ReferenceOffsetAdjustment_StartOrStopTorqueReferenceOffsetAdjustmentCommand = new Command
            {
                Address = 4179
            };
            ReferenceOffsetAdjustment_StartOrStopVelocityReferenceOffsetAdjustmentCommand = new Command
            {
                Address = 4178
            };
            SearchPhaseOrigin_CheckIfDataAvailableCommand = new Command
            {
                Address = 4098
            };
            // The two phase-origin reads, 2306 and 2309, straddle
            // StaticInertiaDetection_ReadStaticInertiaCommand at 2307. In the SearchPhaseOrigin
            // and StaticInertiaDetection groups, every command except the 4098 checks sets
            // NeedOffset.
            SearchPhaseOrigin_ReadPhaseOriginCommand = new Command
            {
                Address = 2306,
                NeedOffset = true
            };
            SearchPhaseOrigin_ReadPhaseOriginCommand2 = new Command
            {
                Address = 2309,
                NeedOffset = true
            };
            SearchPhaseOrigin_StartOrStopCommand = new Command
            {
                Address = 4139,
                NeedOffset = true
            };
            StaticInertiaDetection_CheckIfDataAvailableCommand = new Command
            {
                Address = 4098
            };
            StaticInertiaDetection_ReadStaticInertiaCommand = new Command
            {
                Address = 2307,
                NeedOffset = true
            };
            StaticInertiaDetection_StartOrStopCommand = new Command
            {
                Address = 4140,
                NeedOffset = true
            };
            // Like ControlMode_ControlModeCommand, this sets all four of Address, BitNumber,
            // DataType and NeedOffset, and these two are the only commands here that do.
            StaticInertiaDetection_CheckFor40MotorCommand = new Command
            {
                Address = 840,
                BitNumber = 2,
                DataType = Enumerations.DataType.Hex,
                NeedOffset = true
            };
        }

        /// <summary>
        /// XmlElement without a name keeps the property name as the element name. Renaming a
        /// property therefore renames its element, and an existing file's value for it is then no
        /// longer loaded, leaving the default.
        /// </summary>
        [XmlElement]
        public Command Alarm_CurrentAlarmCommand { get; set; }

        [XmlElement]
        public Command Alarm_HistoryAlarmsStartCommand { get; set; }

        [XmlElement]
        public Command Alarm_ClearHistoryAlarmCommand { get; set; }

        [XmlElement]
        public Command Alarm_ClearCurrentAlarmCommand { get; set; }

        [XmlElement]
        public Command ControlMode_ControlModeCommand { get; set; }

        [XmlElement]
        public Command Di_Config1Command { get; set; }

        [XmlElement]
        public Command Di_Config2Command { get; set; }

        [XmlElement]
        public Command Di_Config3Command { get; set; }

        [XmlElement]
        public Command Di_Config4Command { get; set; }

        [XmlElement]
        public Command Do_Config1Command { get; set; }

        [XmlElement]
        public Command Do_Config2Command { get; set; }

        [XmlElement]
        public Command EncoderSetting_ClearEncoderAlarmCommand { get; set; }

        [XmlElement]
        public Command EncoderSetting_ClearEncoderMultiTurnDataCommand { get; set; }

        [XmlElement]
        public int Fft_SampleObjectInstance { get; set; }

        [XmlElement]
        public Command Fft_SampleBufferCommand { get; set; }

        [XmlElement]
        public int Fft_SampleDataCountFft { get; set; }

        [XmlElement]
        public Command Jog_RunCommand { get; set; }

        [XmlElement]
        public Command Jog_ReverseRunCommand { get; set; }

        [XmlElement]
        public Command Jog_ServoEnableCommand { get; set; }

        [XmlElement]
        public Command Jog_SpeedFeedbackCommand { get; set; }

        [XmlElement]
        public Command ManualParametersTuning_EnterOrExitTestModeCommand { get; set; }

        [XmlElement]
        public Command ManualParametersTuning_StartOrStopTestCommand { get; set; }

        [XmlElement]
        public Command ManualParametersTuning_TestCommandWaveCommand { get; set; }

        [XmlElement]
        public Command ManualParametersTuning_TravelDistanceHighOrderCommand { get; set; }

        [XmlElement]
        public Command ManualParametersTuning_TravelDistanceLowOrderCommand { get; set; }

        [XmlElement]
        public Command ManualParametersTuning_SpeedCommand { get; set; }

        [XmlElement]
        public Command ManualParametersTuning_AcceleratedSpeedCommand { get; set; }

        [XmlElement]
        public Command ManualParametersTuning_FrequencyCommand { get; set; }

        [XmlElement]
        public Command ManualParametersTuning_RepeatTimesCommand { get; set; }

        [XmlElement]
        public Command ManualParametersTuning_StepwiseTimeCommand { get; set; }

        [XmlElement]
        public Command ManualParametersTuning_StopTimeCommand { get; set; }

        [XmlElement]
        public Command ManualParametersTuning_IsOneWayCommand { get; set; }

        [XmlElement]
        public Command ManualParametersTuning_SampleVelocityFeedbackCommand { get; set; }

        [XmlElement]
        public Command ManualParametersTuning_SampleVelocitySettingCommand { get; set; }

        [XmlElement]
        public Command ManualParametersTuning_SamplePositionFeedbackCommand { get; set; }

        [XmlElement]
        public Command ManualParametersTuning_SamplePositionSettingCommand { get; set; }

        [XmlElement]
        public Command ManualParametersTuning_SampleCountCommand { get; set; }

        [XmlElement]
        public Command ManualParametersTuning_SampleTimeCommand { get; set; }

        [XmlElement]
        public int ManualParametersTuning_SampleCountOneTime { get; set; }

        [XmlElement]
        public Command MechanicalFeatures_SettingModeConfigCommand { get; set; }

        [XmlElement]
        public int MechanicalFeatures_SampleObjectConfigData { get; set; }

        [XmlElement]
        public Command MechanicalFeatures_ServoOnOrOffConfigCommand { get; set; }

        [XmlElement]
        public Command MechanicalFeatures_AmplitudeConfigCommand { get; set; }

        [XmlElement]
        public Command MechanicalFeatures_OffsetConfigCommand { get; set; }

        [XmlElement]
        public Command MechanicalFeatures_LowFreqTnCommand { get; set; }

        [XmlElement]
        public Command MechanicalFeatures_HighFreqTnCommand { get; set; }

        [XmlElement]
        public Command MechanicalFeatures_SampleFrequencyCommand { get; set; }

        [XmlElement]
        public Command MechanicalFeatures_EtfeOrderCommand { get; set; }

        [XmlElement]
        public Command MechanicalFeatures_FreqDataU13OrderCommand { get; set; }

        [XmlElement]
        public Command MechanicalFeatures_FreqDataY13OrderCommand { get; set; }

        [XmlElement]
        public Command MechanicalFeatures_FreqDataY14OrderCommand { get; set; }

        [XmlElement]
        public Command MechanicalFeatures_StartOrStopFunctionConfigCommand { get; set; }

        [XmlElement]
        public Command MechanicalFeatures_DataStartCommand { get; set; }

        [XmlElement]
        public int MechanicalFeatures_SampleDataCount { get; set; }

        [XmlElement]
        public int MechanicalFeatures_PointsCountOneTime { get; set; }

        [XmlElement]
        public int Oscilloscope_PointsCountOneTime { get; set; }

        [XmlElement]
        public int Oscilloscope_ChannelsCount { get; set; }

        [XmlElement]
        public uint Oscillscope_SampleObjectDataTypeAddress { get; set; }

        [XmlElement]
        public int Oscilloscope_PointsCountPerChannel { get; set; }

        /// <summary>
        /// Not assigned in the constructor, so it is null unless the XML contains this element.
        /// While it is null, XmlSerializer writes no element for it.
        /// </summary>
        [XmlElement]
        public Command Oscilloscope_TraceCheckIfDataAvailableCommand { get; set; }

        [XmlElement]
        public Command Oscilloscope_CheckIfDataAvailableCommand { get; set; }

        [XmlElement]
        public Command Oscilloscope_SampleParameter0Command { get; set; }

        [XmlElement]
        public Command Oscilloscope_SampleParameter1Command { get; set; }

        [XmlElement]
        public Command Oscilloscope_SampleParameter2Command { get; set; }

        [XmlElement]
        public Command Oscilloscope_SampleParameter3Command { get; set; }

        [XmlElement]
        public Command Oscilloscope_SampleParameter4Command { get; set; }

        [XmlElement]
        public Command Oscilloscope_SampleParameter5Command { get; set; }

        /// <summary>
        /// Without XmlElement, XmlSerializer still writes this public read/write property as an
        /// element named after it, the same as the attributed properties around it.
        /// </summary>
        public Command Oscilloscope_SampleParameter6Command { get; set; }

        public Command Oscilloscope_SampleParameter7Command { get; set; }

        [XmlElement]
        public Command Oscilloscope_SamplePeriodCommand { get; set; }

        [XmlElement]
        public Command Oscilloscope_DataStartCommand { get; set; }

        [XmlElement]
        public Command Oscilloscope_StartOrStopCommand { get; set; }

        /// <summary>
        /// Also left null by the constructor, like Oscilloscope_TraceCheckIfDataAvailableCommand,
        /// so only an XML element gives it a value.
        /// </summary>
        [XmlElement]
        public Command Oscilloscope_TraceStartOrStopCommand { get; set; }

        [XmlElement]
        public Command Oscilloscope_RealDataCountCommand { get; set; }

        [XmlElement]
        public Command Oscilloscope_DataReadCountCommand { get; set; }

        [XmlElement]
        public Command Oscilloscope_StartOffsetCommand { get; set; }

        [XmlElement]
        public Command Oscilloscope_TriggerModeCommand { get; set; }

        [XmlElement]
        public Command Oscilloscope_TriggerThresholdHighOrderCommand { get; set; }

        [XmlElement]
        public Command Oscilloscope_TriggerThresholdHighOrder2Command { get; set; }

        [XmlElement]
        public Command Oscilloscope_TriggerThresholdLowOrderCommand { get; set; }

        [XmlElement]
        public Command Oscilloscope_TriggerThresholdLowOrder2Command { get; set; }

        [XmlElement]
        public Command Oscilloscope_MotorPowerLevelCommand { get; set; }

        [XmlElement]
        public Command Oscilloscope_RatedCurrentIntensityCommand { get; set; }

        [XmlElement]
        public Command Parameter_ResetToDefaultCommand { get; set; }

        [XmlElement]
        public Command Parameter_RequestToReadRangeCommand { get; set; }

        [XmlElement]
        public Command Parameter_ReadMinimumCommand { get; set; }

        [XmlElement]
        public Command Parameter_ReadMaximumCommand { get; set; }

        [XmlElement]
        public Command ReferenceOffsetAdjustment_CheckIfDataAvailableCommand { get; set; }

        [XmlElement]
        public Command ReferenceOffsetAdjustment_ReadTorqueReferenceOffsetCommand { get; set; }

        [XmlElement]
        public Command ReferenceOffsetAdjustment_ReadVelocityReferenceOffsetCommand { get; set; }

        [XmlElement]
        public Command ReferenceOffsetAdjustment_StartOrStopTorqueReferenceOffsetAdjustmentCommand { get; set; }

        [XmlElement]
        public Command ReferenceOffsetAdjustment_StartOrStopVelocityReferenceOffsetAdjustmentCommand { get; set; }

        [XmlElement]
        public Command SearchPhaseOrigin_CheckIfDataAvailableCommand { get; set; }

        [XmlElement]
        public Command SearchPhaseOrigin_ReadPhaseOriginCommand { get; set; }

        [XmlElement]
        public Command SearchPhaseOrigin_ReadPhaseOriginCommand2 { get; set; }

        [XmlElement]
        public Command SearchPhaseOrigin_StartOrStopCommand { get; set; }

        [XmlElement]
        public Command StaticInertiaDetection_CheckIfDataAvailableCommand { get; set; }

        [XmlElement]
        public Command StaticInertiaDetection_ReadStaticInertiaCommand { get; set; }

        [XmlElement]
        public Command StaticInertiaDetection_StartOrStopCommand { get; set; }

        [XmlElement]
        public Command StaticInertiaDetection_CheckFor40MotorCommand { get; set; }

        // The linear-drive commands have no built-in address; a linear drive's configuration file
        // supplies them.
        [XmlElement]
        public Command LinearCurrentLoopParametersAdjust_ReadSamplePeriodCommand { get; set; }

        [XmlElement]
        public Command LinearCurrentLoopParametersAdjust_StartSampleAndCheckStatusCommand { get; set; }

        [XmlElement]
        public Command LinearPositionAndSpeedLoopParametersAdjust_SamplePositionOffsetCommand { get; set; }

        /// <summary>
        /// XmlSerializer leaves out null properties when writing, so saving an object whose linear
        /// commands were never set produces no elements for them.
        /// </summary>
        [XmlElement]
        public Command LinearThreeLoopParametersAdjust_SampleIqCommand { get; set; }

        [XmlElement]
        public Command LinearThreeLoopParametersAdjust_SampleIqrCommand { get; set; }
    }
}
