// Stand-in for Prism 7 (not the real library): Prism.Mvvm.ViewModelLocator.
using System;
using System.ComponentModel;
using System.Windows;

namespace Prism.Mvvm
{
    /// <summary>
    /// AutoWireViewModel="True" on a view sets its DataContext to the view model named after it:
    /// view Ns.Views.X or Ns.Views.XView gets Ns.ViewModels.XViewModel from the view's assembly.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator), new PropertyMetadata(null, OnAutoWireViewModelChanged));

        /// <summary>Makes the view model; the application sets it to resolve through the container.</summary>
        internal static Func<Type, object> ViewModelFactory { get; set; } = Activator.CreateInstance;

        public static bool? GetAutoWireViewModel(DependencyObject obj) => (bool?)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(d) || (bool?)e.NewValue != true || !(d is FrameworkElement view)) return;
            var viewType = view.GetType();
            var viewModelName = viewType.FullName.Replace(".Views.", ".ViewModels.")
                + (viewType.Name.EndsWith("View", StringComparison.Ordinal) ? "Model" : "ViewModel");
            var viewModelType = viewType.Assembly.GetType(viewModelName)
                ?? throw new InvalidOperationException($"No view model {viewModelName} for view {viewType.FullName}.");
            view.DataContext = ViewModelFactory(viewModelType);
        }
    }
}
