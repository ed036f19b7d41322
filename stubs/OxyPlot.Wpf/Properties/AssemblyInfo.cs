// Stand-in for OxyPlot.Wpf (not the real library): the XAML namespace of its controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]
[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf.XamlSeries")]
[assembly: XmlnsPrefix("http://oxyplot.org/wpf", "oxy")]
