// Stand-in for OxyPlot.Wpf (not the real library): a line series declared on a Plot, drawing the
// DataPoints of its ItemsSource and redrawing the plot when that collection changes. Its CLR namespace
// is apart from OxyPlot.Wpf (same XAML namespace) so code using both OxyPlot.Series and OxyPlot.Wpf
// still means the model's LineSeries.
using System.Collections;
using System.Collections.Specialized;
using System.Windows;

namespace OxyPlot.Wpf.XamlSeries
{
    public class LineSeries : FrameworkElement
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable),
            typeof(LineSeries), new PropertyMetadata(null, (d, e) => ((LineSeries)d).OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));

        private readonly OxyPlot.Series.LineSeries _series = new OxyPlot.Series.LineSeries();

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        private void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection) oldCollection.CollectionChanged -= OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection) newCollection.CollectionChanged += OnCollectionChanged;
            OnCollectionChanged(this, null);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => (Parent as Plot)?.InvalidatePlot();

        /// <summary>The model series this stands for; the model reads its points from ItemsSource when it updates its data.</summary>
        internal OxyPlot.Series.Series Sync()
        {
            _series.ItemsSource = ItemsSource;
            return _series;
        }
    }
}
