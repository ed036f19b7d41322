namespace IXDELIA.PriraDex.Business.Toolkit.UserControls.SavedLinesViewer
{
    /// <summary>
    /// What a saved lines file was recorded by.
    /// </summary>
    public enum SavedLinesType
    {
        ManualParametersTuning,
        OscilloscopeSample,
        ParametersTuningHook,
        Signal
    }
}
