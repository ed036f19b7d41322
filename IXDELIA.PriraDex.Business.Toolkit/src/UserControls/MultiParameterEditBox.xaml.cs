/*
 * A user control showing an image, a description and two lists of Parameter models, all exposed as
 * dependency properties for binding. Its only logic sizes the name columns. On Loaded it measures
 * the TextBlock named FormattedParameterName inside each generated item of LeftListBoxParameters
 * and RightListBoxParameters, and stores the widest ActualWidth in LeftTextBlockWidth or
 * RightTextBlockWidth. A list with no measured items keeps the constructor default of 100. The
 * right list starts collapsed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IXDELIA.PriraDex.Business.Toolkit.UserControls
{
    /// <summary>
    /// MultiParameterEditBox.xaml 的交互逻辑
    /// </summary>
    public partial class MultiParameterEditBox
    {
        #region ImageSource

        /// <summary>
        /// Registered without metadata, so it defaults to null and has no change callback.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(
                "ImageSource",
                typeof(ImageSource),
                typeof(MultiParameterEditBox));

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }
        #endregion

        #region Description

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register(
                "Description",
                typeof(string),
                typeof(MultiParameterEditBox));

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }
        #endregion

        #region ParametersPart1

        /// <summary>
        /// No change callback is registered; the control only holds the collection reference for
        /// bindings to use.
        /// </summary>
        public static readonly DependencyProperty ParametersPart1Property =
            DependencyProperty.Register(
                "ParametersPart1", typeof(ObservableCollection<global::IXDELIA.PriraDex.Global.Shared.Models.Parameter>), typeof(MultiParameterEditBox));

        public ObservableCollection<global::IXDELIA.PriraDex.Global.Shared.Models.Parameter> ParametersPart1
        {
            get => (ObservableCollection<global::IXDELIA.PriraDex.Global.Shared.Models.Parameter>)GetValue(ParametersPart1Property);
            set => SetValue(ParametersPart1Property, value);
        }

        #endregion

        #region ParametersPart2

        public static readonly DependencyProperty ParametersPart2Property =
            DependencyProperty.Register(
                "ParametersPart2", typeof(ObservableCollection<global::IXDELIA.PriraDex.Global.Shared.Models.Parameter>), typeof(MultiParameterEditBox));

        public ObservableCollection<global::IXDELIA.PriraDex.Global.Shared.Models.Parameter> ParametersPart2
        {
            get => (ObservableCollection<global::IXDELIA.PriraDex.Global.Shared.Models.Parameter>)GetValue(ParametersPart2Property);
            set => SetValue(ParametersPart2Property, value);
        }
        #endregion

        #region RightParametersVisibility

        /// <summary>
        /// The registered default is Visibility.Visible, the enum's zero value; the constructor
        /// overrides it with Collapsed.
        /// </summary>
        public static readonly DependencyProperty RightParametersVisibilityProperty =
            DependencyProperty.Register(
                "RightParametersVisibility",
                typeof(Visibility),
                typeof(MultiParameterEditBox));

        public Visibility RightParametersVisibility
        {
            get => (Visibility)GetValue(RightParametersVisibilityProperty);
            set => SetValue(RightParametersVisibilityProperty, value);
        }
        #endregion

        #region ImageWitdh

        /// <summary>
        /// Registered without metadata, so the width defaults to 0.0.
        /// </summary>
        public static readonly DependencyProperty ImageWitdhProperty =
            DependencyProperty.Register(
                "ImageWitdh",
                typeof(double),
                typeof(MultiParameterEditBox));

        public double ImageWitdh
        {
            get => (double)GetValue(ImageWitdhProperty);
            set => SetValue(ImageWitdhProperty, value);
        }
        #endregion

        #region LeftTextBlockWidth

        public static readonly DependencyProperty LeftTextBlockWidthProperty =
            DependencyProperty.Register(
                "LeftTextBlockWidth",
                typeof(double),
                typeof(MultiParameterEditBox));

        public double LeftTextBlockWidth
        {
            get => (double)GetValue(LeftTextBlockWidthProperty);
            set => SetValue(LeftTextBlockWidthProperty, value);
        }
        #endregion


        #region RightTextBlockWidth

        public static readonly DependencyProperty RightTextBlockWidthProperty =
            DependencyProperty.Register(
                "RightTextBlockWidth",
                typeof(double),
                typeof(MultiParameterEditBox));

        public double RightTextBlockWidth
        {
            get => (double)GetValue(RightTextBlockWidthProperty);
            set => SetValue(RightTextBlockWidthProperty, value);
        }
        #endregion

        public MultiParameterEditBox()
        {
            InitializeComponent();
            // These are set as local values in the constructor, and a value given on the element
            // in the hosting XAML is applied after construction and replaces them.
            RightParametersVisibility = Visibility.Collapsed;
            LeftTextBlockWidth = 100;
            RightTextBlockWidth = 100;

            // Item containers and their ActualWidth exist only once the visual tree is built and
            // laid out, which is why measuring waits for Loaded.
            Loaded += MultiParameterEditBox_Loaded;
        }

        private void MultiParameterEditBox_Loaded(object sender, RoutedEventArgs e)
        {
            var leftValueList = GetTextBlockWidthInListBoxItems(LeftListBoxParameters);
            var rightValueList = GetTextBlockWidthInListBoxItems(RightListBoxParameters);

            // The widest name wins; measured widths of 80, 132 and 95 give LeftTextBlockWidth 132.
            if(leftValueList.Count != 0)
            {
                LeftTextBlockWidth = leftValueList.Max();
            }

            if (rightValueList.Count != 0)
            {
                RightTextBlockWidth = rightValueList.Max();
            }            
        }

        /// <summary>
        /// Returns one width per item whose template holds an element named FormattedParameterName,
        /// in item order; items without one are skipped.
        /// </summary>
        private List<double> GetTextBlockWidthInListBoxItems(ListBox listBox)
        {
            var widthList = new List<double>();

            for (int i = 0; i < listBox.Items.Count; i++)
            {
                var lbi = (ListBoxItem)listBox.ItemContainerGenerator.ContainerFromIndex(i);
                var cp = FindVisualChild<ContentPresenter>(lbi);
                // FindName on the template, scoped to this ContentPresenter, finds the named
                // element in this item's own template instance.
                var text = (TextBlock)cp.ContentTemplate.FindName("FormattedParameterName", cp);
                if (text != null)
                {
                    widthList.Add(text.ActualWidth);
                }
            }

            return widthList;
        } 

        /// <summary>
        /// A depth-first search that tests each child before descending into it and returns the
        /// first match, or null if there is none.
        /// </summary>
        private TChildItem FindVisualChild<TChildItem>(DependencyObject obj)
            where TChildItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child is TChildItem)
                {
                    return (TChildItem)child;
                }

                TChildItem childOfChild = FindVisualChild<TChildItem>(child);

                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }

            return null;
        }
    }
}
