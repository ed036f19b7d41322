/*
 * A WPF user control for editing one integer parameter, with a header, an optional image, a
 * description, a range and a unit, each exposed as a dependency property. Value binds two-way by
 * default, so a bound source gets the edited number back without Mode=TwoWay. Changes to
 * Description or ImageSource pass from static callbacks to instance methods that share one rule:
 * IntroductionGroupBox is shown when either a description or an image is present. When DirectInput
 * is false, focusing the input box opens a modal ParaBoxPopup bound to Parameter instead of
 * allowing typing, then moves focus elsewhere.
 */
using MahApps.Metro.Controls;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using IXDELIA.PriraDex.Models.DataModels;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls
{
    public partial class ParameterEditBox : UserControl
    {
        public ParameterEditBox()
        {
            InitializeComponent();
        }


        public Visibility ValueEditorVisiblity
        {
            get { return (Visibility)GetValue(ValueEditorVisiblityProperty); }
            set { SetValue(ValueEditorVisiblityProperty, value); }
        }
        /// <summary>
        /// Defaults to Visible, so the value editor shows unless a caller collapses it.
        /// </summary>
        public static readonly DependencyProperty ValueEditorVisiblityProperty = DependencyProperty.Register("ValueEditorVisiblity", typeof(Visibility), typeof(ParameterEditBox), new PropertyMetadata(Visibility.Visible));
        public bool DescriptionTipVisibility
        {
            get { return (bool)GetValue(DescriptionTipVisibilityProperty); }
            set { SetValue(DescriptionTipVisibilityProperty, value); }
        }
        /// <summary>
        /// Despite the name, this is a bool and not a Visibility, and it defaults to false.
        /// </summary>
        public static readonly DependencyProperty DescriptionTipVisibilityProperty = DependencyProperty.Register("DescriptionTipVisibility", typeof(bool), typeof(ParameterEditBox), new PropertyMetadata(false));

        /// <summary>
        /// The default is null, and every change re-runs the introduction visibility rule through
        /// DescriptionPropertyChangedCallback.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(ParameterEditBox), new PropertyMetadata(null, DescriptionPropertyChangedCallback));

        /// <summary>
        /// This PropertyMetadata overload takes only a change callback, so the default value of
        /// Header is null.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(ParameterEditBox), new PropertyMetadata(OnHeaderChanged));

        /// <summary>
        /// Defaults to null, and each change re-runs the same visibility rule as Description, so
        /// the order in which the two are set does not change the result.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ParameterEditBox),
                                        new PropertyMetadata(null, ImageSourcePropertyChangedCallback));

        public static readonly DependencyProperty ImageWitdhProperty =
            DependencyProperty.Register("ImageWitdh", typeof(double), typeof(ParameterEditBox), new PropertyMetadata(0d));

        /// <summary>
        /// No metadata is given, so the default is null until a caller binds or sets a Parameter,
        /// which is also what the popup receives as its DataContext.
        /// </summary>
        public static readonly DependencyProperty ParameterProperty =
            DependencyProperty.Register("Parameter", typeof(Parameter), typeof(ParameterEditBox));

        /// <summary>
        /// Maximum and Minimum have no metadata, so both default to 0 until set.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(ParameterEditBox));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(ParameterEditBox));

        public static readonly DependencyProperty DefaultValueProperty =
            DependencyProperty.Register("DefaultValue", typeof(int), typeof(ParameterEditBox), new PropertyMetadata(0));

        /// <summary>
        /// FrameworkPropertyMetadata with BindsTwoWayByDefault makes a plain {Binding} on Value
        /// write edits back to its source.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(ParameterEditBox),
                                        new FrameworkPropertyMetadata(0) { BindsTwoWayByDefault = true });

        public static readonly DependencyProperty HeaderStringFormatProperty =
            DependencyProperty.Register("HeaderStringFormat", typeof(string), typeof(ParameterEditBox), new PropertyMetadata(null));

        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register("Unit", typeof(string), typeof(ParameterEditBox), new PropertyMetadata(null));

        public static readonly DependencyProperty DirectInputProperty =
            DependencyProperty.Register("DirectInput", typeof(bool), typeof(ParameterEditBox), new PropertyMetadata(true));

        /// <summary>
        /// Defaults to ShowRangeUnit.All.
        /// </summary>
        public static readonly DependencyProperty ShowRangeUnitProperty =
            DependencyProperty.Register("ShowRangeUnit", typeof(ShowRangeUnit), typeof(ParameterEditBox), new PropertyMetadata(ShowRangeUnit.All));

        public static readonly DependencyProperty IsReadonlyProperty =
            DependencyProperty.Register("IsReadonly", typeof(bool), typeof(ParameterEditBox), new PropertyMetadata(false));

        /// <summary>
        /// Registered on ParameterEditBox with type SolidColorBrush and a default of Brushes.White,
        /// separately from the brush property that Control already has.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(SolidColorBrush), typeof(ParameterEditBox), new PropertyMetadata(Brushes.White));

        /// <summary>
        /// The header column width defaults to 120.
        /// </summary>
        public static readonly DependencyProperty HeadWithProperty =
        DependencyProperty.Register("HeadWith", typeof(double), typeof(ParameterEditBox), new PropertyMetadata(120d));


        /// <summary>
        /// The unit column width defaults to 50.
        /// </summary>
        public static readonly DependencyProperty UnitWidthProperty =
            DependencyProperty.Register("UnitWidth", typeof(int), typeof(ParameterEditBox), new PropertyMetadata(50));


        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public double ImageWitdh
        {
            get { return (double)GetValue(ImageWitdhProperty); }
            set { SetValue(ImageWitdhProperty, value); }
        }

        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public int DefaultValue
        {
            get { return (int)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public bool DirectInput
        {
            get { return (bool)GetValue(DirectInputProperty); }
            set { SetValue(DirectInputProperty, value); }
        }
        public ShowRangeUnit ShowRangeUnit
        {
            get { return (ShowRangeUnit)GetValue(ShowRangeUnitProperty); }
            set { SetValue(ShowRangeUnitProperty, value); }
        }
        public string HeaderStringFormat
        {
            get { return (string)GetValue(HeaderStringFormatProperty); }
            set { SetValue(HeaderStringFormatProperty, value); }
        }

        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        public Parameter Parameter
        {
            get { return (Parameter)GetValue(ParameterProperty); }
            set { SetValue(ParameterProperty, value); }
        }


        public bool IsReadonly
        {
            get { return (bool)GetValue(IsReadonlyProperty); }
            set { SetValue(IsReadonlyProperty, value); }
        }
        public SolidColorBrush Background
        {
            get { return (SolidColorBrush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public double HeadWith
        {
            get { return (double)GetValue(HeadWithProperty); }
            set { SetValue(HeadWithProperty, value); }
        }
        public int UnitWidth
        {
            get { return (int)GetValue(UnitWidthProperty); }
            set { SetValue(UnitWidthProperty, value); }
        }

        /// <summary>
        /// The as-cast yields null for any other DependencyObject, and the ?. then skips the call,
        /// so the static callback never throws on a foreign owner.
        /// </summary>
        private static void DescriptionPropertyChangedCallback(DependencyObject dependencyObject,
                                                               DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as ParameterEditBox)?.OnDescriptionChanged();
        }

        private static void ImageSourcePropertyChangedCallback(DependencyObject dependencyObject,
                                                               DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as ParameterEditBox)?.OnImageSourceChanged();
        }

        private static void OnHeaderChanged(DependencyObject dependencyObject,
                                            DependencyPropertyChangedEventArgs args)
        {
            (dependencyObject as ParameterEditBox)?.OnHeaderChanged();
        }

        /// <summary>
        /// The group box is shown if Description is non-empty or if ImageSource's ToString text is
        /// non-empty. A null image source counts as absent. For example, Description = "" with
        /// ImageSource = null collapses the box, but setting either one to a non-empty value shows
        /// it again.
        /// </summary>
        private void OnDescriptionChanged()
        {
            if (!string.IsNullOrEmpty(Description) || !string.IsNullOrEmpty(ImageSource?.ToString()))
            {
                IntroductionGroupBox.Visibility = Visibility.Visible;
            }
            else
            {
                IntroductionGroupBox.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Both inputs are checked again here, not only the image. Clearing the image therefore
        /// keeps the box visible while a description remains.
        /// </summary>
        private void OnImageSourceChanged()
        {
            if (!string.IsNullOrEmpty(Description) || !string.IsNullOrEmpty(ImageSource?.ToString()))
            {
                IntroductionGroupBox.Visibility = Visibility.Visible;
            }
            else
            {
                IntroductionGroupBox.Visibility = Visibility.Collapsed;
            }
        }

        private void OnHeaderChanged()
        {

        }

        /// <summary>
        /// If DirectInput is true, this does nothing and the user types into the box directly.
        /// Otherwise ShowDialog blocks until the popup closes, and the popup edits the same
        /// Parameter object that this control holds.
        /// </summary>
        private void inputBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!DirectInput)
            {
                ParaBoxPopup p = new ParaBoxPopup() { DataContext = Parameter };
                p.ShowDialog();
                // Focus moves to focusBlock after the dialog closes so that the input box does not
                // stay focused. The next click on it then raises GotFocus again and opens the
                // popup anew.
                focusBlock.Focus();
            }
        }
    }
}
