/*
 * CurveDisplayEditor is a UserControl that serves as its own Xceed PropertyGrid type editor.
 * EsProperty is an XML-serializable record that sends change notifications only for Name and
 * Value. ExtendLineSeries wraps an OxyPlot XYAxisSeries and forwards visibility changes to it. It
 * hides the series' Y axis only when no other visible series in the plot uses the same axis key,
 * and it refits and redraws the plot after each change.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using OxyPlot;
using IXDELIA.PriraDex.Models;
using OxyPlot.Series;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer
{
    public partial class CurveDisplayEditor : UserControl, ITypeEditor
    {
        public CurveDisplayEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// propertyItem is ignored, and the same control instance is returned for every property
        /// the grid asks about.
        /// </summary>
        public FrameworkElement ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
        {
            return this;
        }
    }

    [XmlRoot]
    public class EsProperty : INotifyPropertyChanged
    {
        /// <summary>
        /// XmlSerializer runs this constructor before reading elements, so a document without an
        /// IsVisible element gives true.
        /// </summary>
        public EsProperty()
        {
            IsVisible = true;
        }

        /// <summary>
        /// IsVisible, ValueId and Unit are plain auto-properties with no change notification,
        /// unlike Name and Value.
        /// </summary>
        [XmlElement]
        public bool IsVisible { get; set; }

        [XmlElement]
        public string ValueId { get; set; }

        private string _name;

        [XmlElement]
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged();
            }
        }

        [XmlElement]
        public double Unit { get; set; }

        private object _value;
        [XmlElement]
        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so Name and Value raise events
        /// without passing a string.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public sealed class ExtendLineSeries : INotifyPropertyChanged
    {
        #region Private Fileds
        private readonly XYAxisSeries _series;
        private bool _isVisible; 
        #endregion

        #region Constructors
        /// <summary>
        /// _isVisible starts as true without reading series.IsVisible.
        /// </summary>
        public ExtendLineSeries(XYAxisSeries series)
        {
            _series = series;
            _isVisible = true;
        } 
        #endregion

        #region Public Properties

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                _series.IsVisible = value;

                if (value)
                {
                    _series.YAxis.IsAxisVisible = true;
                }
                else
                {
                    // When hiding a series, its axis stays shown if another series with the same
                    // YAxisKey is still visible. For example, with series A and B on one key,
                    // hiding A keeps the axis, and hiding B afterwards hides it.
                    if (!_series.PlotModel.Series.Any(s =>
                    {
                        if (!ReferenceEquals(s, _series))
                        {
                            return (s as XYAxisSeries)?.YAxisKey == _series?.YAxisKey && s.IsVisible;
                        }

                        return false;
                    }))
                    {
                        _series.YAxis.IsAxisVisible = false;
                    }
                }

                // Axes are reset only when a series is shown, so its restored data is refitted
                // into view.
                if (value)
                {
                    _series.PlotModel.ResetAllAxes();
                }

                // InvalidatePlot(true) also updates series data before redrawing, while false only
                // redraws.
                _series.PlotModel.InvalidatePlot(value);

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The title is read from the wrapped series on every access, so it follows later changes
        /// to that series.
        /// </summary>
        public string Title => _series.Title;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
