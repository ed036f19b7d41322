namespace IXDELIA.PriraDex.Monitor.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("IXDELIA.PriraDex.Monitor.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AdvancedButtonHeader {
            get {
                return ResourceManager.GetString("AdvancedButtonHeader", resourceCulture);
            }
        }
        
        internal static string Any {
            get {
                return ResourceManager.GetString("Any", resourceCulture);
            }
        }
        
        internal static string AskForSavingDataBeforeClose {
            get {
                return ResourceManager.GetString("AskForSavingDataBeforeClose", resourceCulture);
            }
        }
        
        internal static string AskForSavingDataBeforeErase {
            get {
                return ResourceManager.GetString("AskForSavingDataBeforeErase", resourceCulture);
            }
        }
        
        internal static string Center {
            get {
                return ResourceManager.GetString("Center", resourceCulture);
            }
        }
        
        internal static string Channel {
            get {
                return ResourceManager.GetString("Channel", resourceCulture);
            }
        }
        
        internal static string Channel0TriggerSetting {
            get {
                return ResourceManager.GetString("Channel0TriggerSetting", resourceCulture);
            }
        }
        
        internal static string ChannelDescription {
            get {
                return ResourceManager.GetString("ChannelDescription", resourceCulture);
            }
        }
        
        internal static string ChannelSetting {
            get {
                return ResourceManager.GetString("ChannelSetting", resourceCulture);
            }
        }
        
        internal static string CloseWindowWhenReadingData {
            get {
                return ResourceManager.GetString("CloseWindowWhenReadingData", resourceCulture);
            }
        }
        
        internal static string CollectingDataAndEstimateTime {
            get {
                return ResourceManager.GetString("CollectingDataAndEstimateTime", resourceCulture);
            }
        }
        
        internal static string CollectingDataAndShowTime {
            get {
                return ResourceManager.GetString("CollectingDataAndShowTime", resourceCulture);
            }
        }
        
        internal static string CollectingTraceData {
            get {
                return ResourceManager.GetString("CollectingTraceData", resourceCulture);
            }
        }
        
        internal static string DatabaseError {
            get {
                return ResourceManager.GetString("DatabaseError", resourceCulture);
            }
        }
        
        internal static string DeviceIsSampling {
            get {
                return ResourceManager.GetString("DeviceIsSampling", resourceCulture);
            }
        }
        
        internal static string DisplaySetting {
            get {
                return ResourceManager.GetString("DisplaySetting", resourceCulture);
            }
        }
        
        internal static string EnableRuler {
            get {
                return ResourceManager.GetString("EnableRuler", resourceCulture);
            }
        }
        
        internal static string EnableSpecifyAddress {
            get {
                return ResourceManager.GetString("EnableSpecifyAddress", resourceCulture);
            }
        }
        
        internal static string Erase {
            get {
                return ResourceManager.GetString("Erase", resourceCulture);
            }
        }
        
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        internal static string ErrorPulseCounter {
            get {
                return ResourceManager.GetString("ErrorPulseCounter", resourceCulture);
            }
        }
        
        internal static string FailedToReadSampleData {
            get {
                return ResourceManager.GetString("FailedToReadSampleData", resourceCulture);
            }
        }
        
        internal static string FailedToSaveFile {
            get {
                return ResourceManager.GetString("FailedToSaveFile", resourceCulture);
            }
        }
        
        internal static string FailedToSetSampleParameters {
            get {
                return ResourceManager.GetString("FailedToSetSampleParameters", resourceCulture);
            }
        }
        
        internal static string FailedToSetTriggerMode {
            get {
                return ResourceManager.GetString("FailedToSetTriggerMode", resourceCulture);
            }
        }
        
        internal static string FastStart {
            get {
                return ResourceManager.GetString("FastStart", resourceCulture);
            }
        }
        
        internal static string FastStartDescription {
            get {
                return ResourceManager.GetString("FastStartDescription", resourceCulture);
            }
        }
        
        internal static string FixYAxisRange {
            get {
                return ResourceManager.GetString("FixYAxisRange", resourceCulture);
            }
        }
        
        internal static string FixYAxisRangeDescription {
            get {
                return ResourceManager.GetString("FixYAxisRangeDescription", resourceCulture);
            }
        }
        
        internal static string Id {
            get {
                return ResourceManager.GetString("Id", resourceCulture);
            }
        }
        
        internal static string Idr {
            get {
                return ResourceManager.GetString("Idr", resourceCulture);
            }
        }
        
        internal static string InputTorqueReference {
            get {
                return ResourceManager.GetString("InputTorqueReference", resourceCulture);
            }
        }
        
        internal static string InternalTorqueRefrence {
            get {
                return ResourceManager.GetString("InternalTorqueRefrence", resourceCulture);
            }
        }
        
        internal static string Iq {
            get {
                return ResourceManager.GetString("Iq", resourceCulture);
            }
        }
        
        internal static string Iqr {
            get {
                return ResourceManager.GetString("Iqr", resourceCulture);
            }
        }
        
        internal static string Iu {
            get {
                return ResourceManager.GetString("Iu", resourceCulture);
            }
        }
        
        internal static string Iv {
            get {
                return ResourceManager.GetString("Iv", resourceCulture);
            }
        }
        
        internal static string LineColor {
            get {
                return ResourceManager.GetString("LineColor", resourceCulture);
            }
        }
        
        internal static string MaximumOfYAxis {
            get {
                return ResourceManager.GetString("MaximumOfYAxis", resourceCulture);
            }
        }
        
        internal static string MaxValueOfXAxis {
            get {
                return ResourceManager.GetString("MaxValueOfXAxis", resourceCulture);
            }
        }
        
        internal static string Millisecond {
            get {
                return ResourceManager.GetString("Millisecond", resourceCulture);
            }
        }
        
        internal static string MinimumOfYAxis {
            get {
                return ResourceManager.GetString("MinimumOfYAxis", resourceCulture);
            }
        }
        
        internal static string MinValueOfXAxis {
            get {
                return ResourceManager.GetString("MinValueOfXAxis", resourceCulture);
            }
        }
        
        internal static string MotorOverSpeed {
            get {
                return ResourceManager.GetString("MotorOverSpeed", resourceCulture);
            }
        }
        
        internal static string NoDataToBeSaved {
            get {
                return ResourceManager.GetString("NoDataToBeSaved", resourceCulture);
            }
        }
        
        internal static string NoImageToBeSaved {
            get {
                return ResourceManager.GetString("NoImageToBeSaved", resourceCulture);
            }
        }
        
        internal static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }
        
        internal static string NoneAlarm {
            get {
                return ResourceManager.GetString("NoneAlarm", resourceCulture);
            }
        }
        
        internal static string NotAValidSavedLinesDataFile {
            get {
                return ResourceManager.GetString("NotAValidSavedLinesDataFile", resourceCulture);
            }
        }
        
        internal static string OpenData {
            get {
                return ResourceManager.GetString("OpenData", resourceCulture);
            }
        }
        
        internal static string Oscilloscope {
            get {
                return ResourceManager.GetString("Oscilloscope", resourceCulture);
            }
        }
        
        internal static string OscilloscopeData {
            get {
                return ResourceManager.GetString("OscilloscopeData", resourceCulture);
            }
        }
        
        internal static string OscilloscopeImage {
            get {
                return ResourceManager.GetString("OscilloscopeImage", resourceCulture);
            }
        }
        
        internal static string OtherSampleParameter {
            get {
                return ResourceManager.GetString("OtherSampleParameter", resourceCulture);
            }
        }
        
        internal static string Overload {
            get {
                return ResourceManager.GetString("Overload", resourceCulture);
            }
        }
        
        internal static string Paracorrupt {
            get {
                return ResourceManager.GetString("Paracorrupt", resourceCulture);
            }
        }
        
        internal static string PresentLocation {
            get {
                return ResourceManager.GetString("PresentLocation", resourceCulture);
            }
        }
        
        internal static string Property {
            get {
                return ResourceManager.GetString("Property", resourceCulture);
            }
        }
        
        internal static string SampleParameter {
            get {
                return ResourceManager.GetString("SampleParameter", resourceCulture);
            }
        }
        
        internal static string SamplePeriod {
            get {
                return ResourceManager.GetString("SamplePeriod", resourceCulture);
            }
        }
        
        internal static string SamplePeriodDescription {
            get {
                return ResourceManager.GetString("SamplePeriodDescription", resourceCulture);
            }
        }
        
        internal static string SampleSetting {
            get {
                return ResourceManager.GetString("SampleSetting", resourceCulture);
            }
        }
        
        internal static string SaveData {
            get {
                return ResourceManager.GetString("SaveData", resourceCulture);
            }
        }
        
        internal static string SaveImage {
            get {
                return ResourceManager.GetString("SaveImage", resourceCulture);
            }
        }
        
        internal static string SaveImageToClipboard {
            get {
                return ResourceManager.GetString("SaveImageToClipboard", resourceCulture);
            }
        }
        
        internal static string Search {
            get {
                return ResourceManager.GetString("Search", resourceCulture);
            }
        }
        
        internal static string ServoUnConnectMainPower {
            get {
                return ResourceManager.GetString("ServoUnConnectMainPower", resourceCulture);
            }
        }
        
        internal static string SettingParameters {
            get {
                return ResourceManager.GetString("SettingParameters", resourceCulture);
            }
        }
        
        internal static string SettingPulseCounter {
            get {
                return ResourceManager.GetString("SettingPulseCounter", resourceCulture);
            }
        }
        
        internal static string ShowChannel {
            get {
                return ResourceManager.GetString("ShowChannel", resourceCulture);
            }
        }
        
        internal static string ShowDataPoint {
            get {
                return ResourceManager.GetString("ShowDataPoint", resourceCulture);
            }
        }
        
        internal static string ShowGridLine {
            get {
                return ResourceManager.GetString("ShowGridLine", resourceCulture);
            }
        }
        
        internal static string ShowTooltip {
            get {
                return ResourceManager.GetString("ShowTooltip", resourceCulture);
            }
        }
        
        internal static string SpecifyAddress {
            get {
                return ResourceManager.GetString("SpecifyAddress", resourceCulture);
            }
        }
        
        internal static string SpecifyDataType {
            get {
                return ResourceManager.GetString("SpecifyDataType", resourceCulture);
            }
        }
        
        internal static string SpecifyDataType_16BitDecimal {
            get {
                return ResourceManager.GetString("SpecifyDataType_16BitDecimal", resourceCulture);
            }
        }
        
        internal static string SpecifyDataType_32BitDecimal {
            get {
                return ResourceManager.GetString("SpecifyDataType_32BitDecimal", resourceCulture);
            }
        }
        
        internal static string SpecifyDataType_64BitDecimal {
            get {
                return ResourceManager.GetString("SpecifyDataType_64BitDecimal", resourceCulture);
            }
        }
        
        internal static string SpecifyDataType_Unsigned16BitDemical {
            get {
                return ResourceManager.GetString("SpecifyDataType_Unsigned16BitDemical", resourceCulture);
            }
        }
        
        internal static string SpecifyDataType_Unsigned32BitDecimal {
            get {
                return ResourceManager.GetString("SpecifyDataType_Unsigned32BitDecimal", resourceCulture);
            }
        }
        
        internal static string SpecifyDataType_Unsigned64BitDecimal {
            get {
                return ResourceManager.GetString("SpecifyDataType_Unsigned64BitDecimal", resourceCulture);
            }
        }
        
        internal static string SpeedFeedback {
            get {
                return ResourceManager.GetString("SpeedFeedback", resourceCulture);
            }
        }
        
        internal static string SpeedFeedback0Dot1RPerMin {
            get {
                return ResourceManager.GetString("SpeedFeedback0Dot1RPerMin", resourceCulture);
            }
        }
        
        internal static string SpeedSetting {
            get {
                return ResourceManager.GetString("SpeedSetting", resourceCulture);
            }
        }
        
        internal static string SpeedSetting0Dot1RPerMin {
            get {
                return ResourceManager.GetString("SpeedSetting0Dot1RPerMin", resourceCulture);
            }
        }
        
        internal static string StandardButtonHeader {
            get {
                return ResourceManager.GetString("StandardButtonHeader", resourceCulture);
            }
        }
        
        internal static string StandardColorsHeader {
            get {
                return ResourceManager.GetString("StandardColorsHeader", resourceCulture);
            }
        }
        
        internal static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }
        
        internal static string Stop {
            get {
                return ResourceManager.GetString("Stop", resourceCulture);
            }
        }
        
        internal static string Time {
            get {
                return ResourceManager.GetString("Time", resourceCulture);
            }
        }
        
        internal static string TracePeriod {
            get {
                return ResourceManager.GetString("TracePeriod", resourceCulture);
            }
        }
        
        internal static string TracePeriodDescription {
            get {
                return ResourceManager.GetString("TracePeriodDescription", resourceCulture);
            }
        }
        
        internal static string TraceTime {
            get {
                return ResourceManager.GetString("TraceTime", resourceCulture);
            }
        }
        
        internal static string TraceTimeDescription {
            get {
                return ResourceManager.GetString("TraceTimeDescription", resourceCulture);
            }
        }
        
        internal static string TriggerMode {
            get {
                return ResourceManager.GetString("TriggerMode", resourceCulture);
            }
        }
        
        internal static string TriggerMode_Any {
            get {
                return ResourceManager.GetString("TriggerMode_Any", resourceCulture);
            }
        }
        
        internal static string TriggerMode_EletronicGearOrPulseFre {
            get {
                return ResourceManager.GetString("TriggerMode_EletronicGearOrPulseFre", resourceCulture);
            }
        }
        
        internal static string TriggerMode_FallingEdge {
            get {
                return ResourceManager.GetString("TriggerMode_FallingEdge", resourceCulture);
            }
        }
        
        internal static string TriggerMode_LargerThanThreshold {
            get {
                return ResourceManager.GetString("TriggerMode_LargerThanThreshold", resourceCulture);
            }
        }
        
        internal static string TriggerMode_LessThanThreshold {
            get {
                return ResourceManager.GetString("TriggerMode_LessThanThreshold", resourceCulture);
            }
        }
        
        internal static string TriggerMode_None {
            get {
                return ResourceManager.GetString("TriggerMode_None", resourceCulture);
            }
        }
        
        internal static string TriggerMode_Paracorrupt {
            get {
                return ResourceManager.GetString("TriggerMode_Paracorrupt", resourceCulture);
            }
        }
        
        internal static string TriggerMode_PositiondevCountOver {
            get {
                return ResourceManager.GetString("TriggerMode_PositiondevCountOver", resourceCulture);
            }
        }
        
        internal static string TriggerMode_PositiondevPulseOver {
            get {
                return ResourceManager.GetString("TriggerMode_PositiondevPulseOver", resourceCulture);
            }
        }
        
        internal static string TriggerMode_RisingEdge {
            get {
                return ResourceManager.GetString("TriggerMode_RisingEdge", resourceCulture);
            }
        }
        
        internal static string TriggerMode_TriggerWhenError {
            get {
                return ResourceManager.GetString("TriggerMode_TriggerWhenError", resourceCulture);
            }
        }
        
        internal static string TriggerMode_TriggerWhenUpdate {
            get {
                return ResourceManager.GetString("TriggerMode_TriggerWhenUpdate", resourceCulture);
            }
        }
        
        internal static string TriggerModeDescription {
            get {
                return ResourceManager.GetString("TriggerModeDescription", resourceCulture);
            }
        }
        
        internal static string TriggerThreshold {
            get {
                return ResourceManager.GetString("TriggerThreshold", resourceCulture);
            }
        }
        
        internal static string TriggerThresholdDescription {
            get {
                return ResourceManager.GetString("TriggerThresholdDescription", resourceCulture);
            }
        }
        
        internal static string Ud {
            get {
                return ResourceManager.GetString("Ud", resourceCulture);
            }
        }
        
        internal static string Unit {
            get {
                return ResourceManager.GetString("Unit", resourceCulture);
            }
        }
        
        internal static string Uq {
            get {
                return ResourceManager.GetString("Uq", resourceCulture);
            }
        }
        
        internal static string Value {
            get {
                return ResourceManager.GetString("Value", resourceCulture);
            }
        }
        
        internal static string WaitingForServoPrepared {
            get {
                return ResourceManager.GetString("WaitingForServoPrepared", resourceCulture);
            }
        }
    }
}
