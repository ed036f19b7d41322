namespace IXDELIA.Controls.XamlIcon
{
    /// <summary>
    /// The icons of the pages. Each member names the embedded drawing
    /// XamlIcon/XImage/&lt;member&gt;.xaml that XamlIcon.GetDrawingImage loads; None is no icon.
    /// The values are fixed because pages also give an icon by number: 28 is the guide icon of
    /// the low-voltage guide and 31 the signal input icon of the multi-axis input allocation.
    /// </summary>
    public enum XamlEnum
    {
        None = 0,
        Setting = 1,
        pic_data = 2,
        oscilloscope = 3,
        file_medicalrecord = 4,
        fa_cog = 5,
        crsh_27 = 6,
        cog_outline = 7,
        chart = 8,
        Tune = 9,
        Trace = 10,
        Text_8 = 11,
        Result = 12,
        Parameter = 13,
        OutputSignalAllocation = 14,
        MultiBookmarkedOutline = 15,
        MotorParameterManager = 16,
        Import = 17,
        Homing = 18,
        GuideCircle_620 = 19,
        FRICTIONANALYZE_TOP = 20,
        Element32_Fault32 = 21,
        Compare = 22,
        ClosedCaption = 23,
        BunchParametersModeIcon = 24,
        Bar_simpchart = 25,
        Alarms = 26,
        Advance = 27,
        license = 28,
        ANNo4 = 29,
        SignalInput = 31
    }
}
