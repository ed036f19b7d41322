/*
 * Popup window that exposes a parameter collection and a list of disabled numbers as dependency
 * properties, and tells its owner through an event when OK is pressed. The owner fills Parameters
 * and DisabledPns, subscribes to OnSureToDownloadEvent, and gets the event while the window is
 * still open, just before it closes.
 */
using IXDELIA.PriraDex.Models.DataModels;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls
{
    /// <summary>
    /// MultiParasBoxPopup.xaml 的交互逻辑
    /// </summary>
    public partial class MultiParasBoxPopup
    {
        public static readonly DependencyProperty ParametersProperty = DependencyProperty.Register("Parameters", typeof(ObservableCollection<Parameter>), typeof(MultiParasBoxPopup));

        public ObservableCollection<Parameter> Parameters
        {
            get => (ObservableCollection<Parameter>)GetValue(ParametersProperty);
            set => SetValue(ParametersProperty, value);
        }

        public event EventHandler OnSureToDownloadEvent;

        public static readonly DependencyProperty DisabledPnsProperty = DependencyProperty.Register("DisabledPns", typeof(ObservableCollection<int>), typeof(MultiParasBoxPopup));

        public ObservableCollection<int> DisabledPns
        {
            get => (ObservableCollection<int>)GetValue(DisabledPnsProperty);
            set => SetValue(DisabledPnsProperty, value);
        }

        public MultiParasBoxPopup()
        {
            // Each instance gets its own collections before InitializeComponent, because the
            // registered properties have no default value and XAML bindings would otherwise see
            // null.
            Parameters = new ObservableCollection<Parameter>();
            DisabledPns = new ObservableCollection<int>();
            InitializeComponent();
        }

        private void Ok_OnClick(object sender, RoutedEventArgs e)
        {
            OnSureToDownloadEvent?.Invoke(this, EventArgs.Empty);
            Close();
        }
    }
}
