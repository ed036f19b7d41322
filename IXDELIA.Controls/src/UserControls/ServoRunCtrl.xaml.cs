/*
 * A WPF user control holding two bool dependency properties and two Prism commands that take
 * bool?, all bindable from the parent view. Its preview mouse-down handler asks subscribers of
 * ToggleSwitchMouseDownProxyEvent whether the press may continue, and swallows the press when they
 * answer false.
 */
using Prism.Commands;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IXDELIA.Controls.UserControls
{
	/// <summary>
	/// ServoRunCtrl.xaml 的交互逻辑
	/// </summary>
	public partial class ServoRunCtrl : UserControl
	{
		public ServoRunCtrl()
		{
			InitializeComponent();
		}

		public bool OnOff
		{
			get { return (bool) GetValue(OnOffProperty); }
			set { SetValue(OnOffProperty, value); }
		}

		public static readonly DependencyProperty OnOffProperty =
			DependencyProperty.Register("OnOff", typeof(bool), typeof(ServoRunCtrl), new PropertyMetadata(false));




		public bool RunStop
		{
			get { return (bool)GetValue(RunStopProperty); }
			set { SetValue(RunStopProperty, value); }
		}

		public static readonly DependencyProperty RunStopProperty =
			DependencyProperty.Register("RunStop", typeof(bool), typeof(ServoRunCtrl), new PropertyMetadata(false));





		public DelegateCommand<bool?> OnOffCommand
		{
			get { return (DelegateCommand<bool?>)GetValue(OnOffCommandProperty); }
			set { SetValue(OnOffCommandProperty, value); }
		}

		public static readonly DependencyProperty OnOffCommandProperty =
			DependencyProperty.Register("OnOffCommand", typeof(DelegateCommand<bool?>), typeof(ServoRunCtrl), new PropertyMetadata(null));




		public DelegateCommand<bool?> RunStopCommand
		{
			get { return (DelegateCommand<bool?>)GetValue(RunStopCommandProperty); }
			set { SetValue(RunStopCommandProperty, value); }
		}

		public static readonly DependencyProperty RunStopCommandProperty =
			DependencyProperty.Register("RunStopCommand", typeof(DelegateCommand<bool?>), typeof(ServoRunCtrl), new PropertyMetadata(null));



		/// <summary>
		/// Subscribers return true to allow the press, false to block it, or null to leave it
		/// alone.
		/// </summary>
		public event Func<bool?> ToggleSwitchMouseDownProxyEvent;

		private void OnoffS_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// With no subscribers the null-conditional yields null; with several, only the last
			// subscriber's return value counts.
			var result = ToggleSwitchMouseDownProxyEvent?.Invoke();
			if (!result.HasValue)
			{
				e.Handled = false;
			}
			else
			{
				// For example, a result of false sets Handled to true, so the press never reaches
				// the switch.
				e.Handled = !result.Value;
			}
		}
	}
}
