/*
 * Hosts a WPF editor for one integer parameter, publishing its header, unit, range, default and
 * current value, layout widths, picture and description as dependency properties that XAML can set
 * or bind. Value binds two-way by default, so edits flow back to the bound source without an
 * explicit Mode. Only Description and ImageSource carry change logic: a change to either one
 * re-evaluates whether IntroductionGroupBox is shown, using both values together. When DirectInput
 * is false, focusing the input box opens a ParaBoxPopup whose DataContext is the bound Parameter,
 * then moves focus to focusBlock.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IXDELIA.PriraDex.Models.DataModels;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls
{
    /// <summary>
    ///     ParameterEditBoxWithAlarmTips.xaml 的交互逻辑
    /// </summary>
    public partial class ParameterEditBoxWithAlarmTips : UserControl
    {
        #region 依赖属性

        /// <summary>
        ///     1.先注册依赖属性：简化依赖属性的注册过程创建控件：
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description",
                typeof(string), typeof(ParameterEditBoxWithAlarmTips),
                new PropertyMetadata(null, DescriptionPropertyChangedCallback));

        /// <summary>
        /// Uses the PropertyMetadata overload that takes only a change callback, so the default
        /// Header is null; each change is forwarded to the instance OnHeaderChanged below.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header",
                typeof(string), typeof(ParameterEditBoxWithAlarmTips),
                new PropertyMetadata(OnHeaderChanged));

        /// <summary>
        /// Default null; any change calls OnImageSourceChanged, which weighs this value together
        /// with Description to decide whether IntroductionGroupBox is visible.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource",
                typeof(ImageSource), typeof(ParameterEditBoxWithAlarmTips),
                new PropertyMetadata(null, ImageSourcePropertyChangedCallback));

        /// <summary>
        /// The default must be written as 0.0: WPF checks at registration that the default value's
        /// type matches the property type, so an int 0 for a double property would throw when the
        /// type is first initialized.
        /// </summary>
        public static readonly DependencyProperty ImageWitdhProperty =
            DependencyProperty.Register("ImageWitdh",
                typeof(double), typeof(ParameterEditBoxWithAlarmTips),
                new PropertyMetadata(0.0));

        /// <summary>
        /// Registered without metadata, so Maximum and Minimum both default to 0; this code-behind
        /// never compares Value against them.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(ParameterEditBoxWithAlarmTips));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(ParameterEditBoxWithAlarmTips));

        public static readonly DependencyProperty DefaultValueProperty =
            DependencyProperty.Register("DefaultValue", typeof(int), typeof(ParameterEditBoxWithAlarmTips),
                new PropertyMetadata(0));

        /// <summary>
        /// BindsTwoWayByDefault makes a plain binding on Value write user edits back to its source;
        /// the default is 0.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int),
                typeof(ParameterEditBoxWithAlarmTips),
                new FrameworkPropertyMetadata(0) { BindsTwoWayByDefault = true });

        public static readonly DependencyProperty HeaderStringFormatProperty =
            DependencyProperty.Register("HeaderStringFormat",
                typeof(string), typeof(ParameterEditBoxWithAlarmTips),
                new PropertyMetadata(null));

        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register("Unit",
                typeof(string), typeof(ParameterEditBoxWithAlarmTips),
                new PropertyMetadata(null));
        /// <summary>
        /// Defaults to true; inputBox_GotFocus opens the popup only when this is false.
        /// </summary>
        public static readonly DependencyProperty DirectInputProperty =
            DependencyProperty.Register("DirectInput",
                typeof(bool), typeof(ParameterEditBoxWithAlarmTips),
                new PropertyMetadata(true));
        /// <summary>
        /// Defaults to ShowRangeUnit.All and has no change callback.
        /// </summary>
        public static readonly DependencyProperty ShowRangeUnitProperty =
            DependencyProperty.Register("ShowRangeUnit",
                typeof(ShowRangeUnit), typeof(ParameterEditBoxWithAlarmTips),
                new PropertyMetadata(ShowRangeUnit.All));
        public static readonly DependencyProperty IsReadonlyProperty =
            DependencyProperty.Register("IsReadonly",
                typeof(bool), typeof(ParameterEditBoxWithAlarmTips),
                new PropertyMetadata(false));

        /// <summary>
        /// Brushes.White is a frozen, shared brush, so one instance can serve as the default for
        /// every control without being modified through any of them.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background",
                typeof(SolidColorBrush), typeof(ParameterEditBoxWithAlarmTips),
                new PropertyMetadata(Brushes.White));


        /// <summary>
        /// Default 120.0 is written as a double for the same type-matching reason as ImageWitdh.
        /// </summary>
        public static readonly DependencyProperty HeadWithProperty =
            DependencyProperty.Register("HeadWith", typeof(double), typeof(ParameterEditBoxWithAlarmTips),
                new PropertyMetadata(120.0));

        /// <summary>
        /// Default Visible, stored as a Visibility value rather than a bool.
        /// </summary>
        public static readonly DependencyProperty ValueEditorVisiblityProperty =
            DependencyProperty.Register("ValueEditorVisiblity", typeof(Visibility),
                typeof(ParameterEditBoxWithAlarmTips),
                new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Typed as bool, not Visibility, with default false.
        /// </summary>
        public static readonly DependencyProperty DescriptionTipVisibilityProperty =
            DependencyProperty.Register("DescriptionTipVisibility", typeof(bool), typeof(ParameterEditBoxWithAlarmTips),
                new PropertyMetadata(false));

        /// <summary>
        /// No metadata, so Parameter stays null until set; inputBox_GotFocus hands this object,
        /// null or not, to the popup as its DataContext.
        /// </summary>
        public static readonly DependencyProperty ParameterProperty =
            DependencyProperty.Register("Parameter", typeof(Parameter), typeof(ParameterEditBoxWithAlarmTips));

        /// <summary>
        /// The int literal 50 matches the int property type, as the registration check requires.
        /// </summary>
        public static readonly DependencyProperty UnitWidthProperty =
            DependencyProperty.Register("UnitWidth", typeof(int), typeof(ParameterEditBoxWithAlarmTips),
                new PropertyMetadata(50));
        #endregion

        #region 依赖属性回调

        public Visibility ValueEditorVisiblity
        {
            get => (Visibility)GetValue(ValueEditorVisiblityProperty);
            set => SetValue(ValueEditorVisiblityProperty, value);
        }

        public bool DescriptionTipVisibility
        {
            get => (bool)GetValue(DescriptionTipVisibilityProperty);
            set => SetValue(DescriptionTipVisibilityProperty, value);
        }

        /// <summary>
        ///     细节属性
        /// </summary>
        public String Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        public Parameter Parameter
        {
            get => (Parameter)GetValue(ParameterProperty);
            set => SetValue(ParameterProperty, value);
        }

        private static void DescriptionPropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as ParameterEditBoxWithAlarmTips)?.OnDescriptionChanged();
        }

        /// <summary>
        ///     参数名称
        /// </summary>
        public String Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public string Unit
        {
            get => (string)GetValue(UnitProperty);
            set => SetValue(UnitProperty, value);
        }

        public string HeaderStringFormat
        {
            get => (string)GetValue(HeaderStringFormatProperty);
            set => SetValue(HeaderStringFormatProperty, value);
        }

        /// <summary>
        ///     图片
        /// </summary>
        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        private static void ImageSourcePropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as ParameterEditBoxWithAlarmTips)?.OnImageSourceChanged();
        }

        /// <summary>
        ///     图片宽度
        /// </summary>
        public double ImageWitdh
        {
            get => (double)GetValue(ImageWitdhProperty);
            set => SetValue(ImageWitdhProperty, value);
        }

        /// <summary>
        ///     最大值
        /// </summary>
        public int Maximum
        {
            get => (int)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        /// <summary>
        ///     最小值
        /// </summary>
        public int Minimum
        {
            get => (int)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public int DefaultValue
        {
            get => (int)GetValue(DefaultValueProperty);
            set => SetValue(DefaultValueProperty, value);
        }
        /// <summary>
        ///     当前值
        /// </summary>
        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
        public bool DirectInput
        {
            get => (bool)GetValue(DirectInputProperty);
            set => SetValue(DirectInputProperty, value);
        }
        public ShowRangeUnit ShowRangeUnit
        {
            get => (ShowRangeUnit)GetValue(ShowRangeUnitProperty);
            set => SetValue(ShowRangeUnitProperty, value);
        }

        public bool IsReadonly
        {
            get => (bool)GetValue(IsReadonlyProperty);
            set => SetValue(IsReadonlyProperty, value);
        }

        public SolidColorBrush Background
        {
            get => (SolidColorBrush)GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        public double HeadWith
        {
            get => (double)GetValue(HeadWithProperty);
            set => SetValue(HeadWithProperty, value);
        }

        public int UnitWidth
        {
            get => (int)GetValue(UnitWidthProperty);
            set => SetValue(UnitWidthProperty, value);
        }

        private static void OnHeaderChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            (dependencyObject as ParameterEditBoxWithAlarmTips)?.OnHeaderChanged();
        }

        #endregion
        /// <summary>
        /// InitializeComponent loads the XAML and fills named fields such as IntroductionGroupBox
        /// and focusBlock, which the methods below use.
        /// </summary>
        public ParameterEditBoxWithAlarmTips()
        {
            InitializeComponent();
        }

        #region 依赖属性回调

        /// <summary>
        /// Collapses IntroductionGroupBox only when both Description and the string form of
        /// ImageSource are null or empty. For example, Description "" with ImageSource null makes
        /// ImageSource?.ToString() null, both tests are true and the box collapses. Description
        /// "Range hint" alone keeps the box Visible.
        /// </summary>
        private void OnDescriptionChanged()
        {
            IntroductionGroupBox.Visibility = (string.IsNullOrEmpty(Description) &&
                                               string.IsNullOrEmpty(ImageSource?.ToString()))
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        /// <summary>
        /// Applies the same rule as OnDescriptionChanged, so a change to either property
        /// re-evaluates it. Callbacks fire only on change, so the box keeps its XAML visibility
        /// while both properties stay at their null defaults.
        /// </summary>
        private void OnImageSourceChanged()
        {
            IntroductionGroupBox.Visibility = (string.IsNullOrEmpty(Description) &&
                                               string.IsNullOrEmpty(ImageSource?.ToString()))
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        private void OnHeaderChanged()
        {
        }

        #endregion

        /// <summary>
        /// Runs when the input box gains focus. With DirectInput true nothing happens here; with
        /// false it shows a ParaBoxPopup bound to Parameter.
        /// </summary>
        private void inputBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!DirectInput)
            {
                var popup = new ParaBoxPopup() { DataContext = this.Parameter };
                popup.ShowDialog();
                // After ShowDialog returns, focus moves off the input box, so the next click on it
                // raises GotFocus again and reopens the popup. If focus stayed on the box, no
                // further GotFocus would arrive.
                focusBlock.Focus();
            }
        }
    }
}
