/*
 * XML-serializable data for a saved plot. SavedLines holds the servo and motor names, a type, a
 * title, a list of properties, the axes and the line series. Each EsLineSeries carries its points,
 * its style and the keys of the axes it uses. Constructors give every collection and style field a
 * starting value, so a new instance never holds null lists.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using OxyPlot;
using IXDELIA.PriraDex.Global.Shared;
using OxyPlot.Axes;
using System.Xml.Serialization;
namespace IXDELIA.PriraDex.Business.Toolkit.UserControls.SavedLinesViewer
{
    [XmlRoot]
    public class SavedLines
    {
        /// <summary>
        /// Each list starts empty, so new records can be filled with Add at once. When a read file
        /// has no element for a list, that list stays empty rather than null.
        /// </summary>
        public SavedLines()
        {
            EsLinearAxises = new List<EsLinearAxis>();
            EsProperties = new List<EsProperty>();
            EsLineSeries = new List<EsLineSeries>();
        }
        [XmlElement]
        public string ServoName { get; set; }
        [XmlElement]
        public string MotorNames { get; set; }
        [XmlElement]
        public SavedLinesType Type { get; set; }
        [XmlElement]
        public string Title { get; set; }
        [XmlArray]
        public List<EsProperty> EsProperties { get; set; }
        [XmlArray]
        public List<EsLinearAxis> EsLinearAxises { get; set; }               
        [XmlArray]
        public List<EsLineSeries> EsLineSeries { get; set; }
    }
    [XmlRoot]
    public class EsLineSeries
    {
        /// <summary>
        /// These defaults hold for new series and for any field missing from a read file: visible,
        /// solid black, and no points. In OxyPlot tracker text, {0} is the series title, {1} and
        /// {2} are the X axis title and value, and {3} and {4} are the Y axis title and value. Here
        /// {4:0} rounds Y to a whole number.
        /// </summary>
        public EsLineSeries()
        {
            IsVisible = true;
            Color = Colors.Black;
            LineStyle = LineStyle.Solid;
            Points = new Point[0];
            TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4:0}";
        }
        [XmlElement]
        public bool IsVisible { get; set; }
        [XmlElement]
        public string Title { get; set; }
        [XmlElement]
        public Color Color { get; set; }
        [XmlElement]
        public LineStyle LineStyle { get; set; }
        [XmlArray()]
        public Point[] Points { get; set; }
        [XmlElement]
        public string XAxisKey { get; set; }
        [XmlElement]
        public string YAxisKey { get; set; }
        [XmlElement]
        public string TrackerFormatString { get; set; }
        [XmlElement]
        public UInt32 AxislIndex { get; set; }
        [XmlElement]
        public double CurrentIntensityPercentageRatio { get; set; }
        [XmlElement]
        public UInt32 SampleParameterAddress { get; set; }
    }
    [XmlRoot]
    public class EsLinearAxis
    {
        /// <summary>
        /// A fresh GUID string gives each new axis its own key. When an axis is read from XML, the
        /// stored Key replaces this value, because the serializer sets properties after
        /// construction.
        /// </summary>
        public EsLinearAxis()
        {
            Key = System.Guid.NewGuid().ToString();
        }
        /// <summary>
        /// These properties have no XML attributes, but as public read/write properties
        /// XmlSerializer still writes them as elements named after the properties.
        /// </summary>
        public double Angle { get; set; }
        public string Key { get; set; }
        public string Title { get; set; }
        public string Unit { get; set; }
        public AxisPosition Position { get; set; }
        public LineStyle MajorGridlineStyle { get; set; }
        public int PositionTier { get; set; }

    }
}
