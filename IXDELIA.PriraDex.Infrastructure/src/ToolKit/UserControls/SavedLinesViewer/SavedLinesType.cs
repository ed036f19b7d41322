namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer
{
    /// <summary>
    /// The page a saved lines file was recorded by; the viewer names its snapshots after it.
    /// </summary>
    public enum SavedLinesType
    {
        Oscilloscope,
        ManualParametersTuning,
        OscilloscopeSample,
        ParametersTuningHook,
        SerialData,
        Signal,
        Trace,
        XY
    }
}
