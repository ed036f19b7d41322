using System.Windows;

namespace IXDELIA.PriraDex.Business.Toolkit.UserControls
{
    /// <summary>
    /// Integer box of one parameter; Value binds two way; Minimum and Maximum bound what a user may enter.
    /// </summary>
    public partial class ParameterEditBox
    {
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(nameof(Minimum), typeof(int), typeof(ParameterEditBox),
                new PropertyMetadata(int.MinValue));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(nameof(Maximum), typeof(int), typeof(ParameterEditBox),
                new PropertyMetadata(int.MaxValue));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(int), typeof(ParameterEditBox),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ParameterEditBox()
        {
            InitializeComponent();
        }

        public int Minimum
        {
            get => (int)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public int Maximum
        {
            get => (int)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
    }
}
