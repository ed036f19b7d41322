namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer
{
    /// <summary>
    /// One row of the double-cursor readout: an axis title, its values at cursors A and B, B
    /// minus A, and the statistics of the samples between the cursors (empty on the X row).
    /// </summary>
    public class DoubleCursorInfoWindowModel
    {
        public string YAxisTitle { get; set; }

        public string YAxisValue1 { get; set; }

        public string YAxisValue2 { get; set; }

        public string Value2SubValue1 { get; set; }

        public string Average { get; set; }

        public string Min { get; set; }

        public string Max { get; set; }

        public string RMS { get; set; }
    }
}
