/*
 * Displays a vector icon chosen through the XamlImage enum property. Each change loads the
 * embedded XAML resource named after the enum value, parses it as a Drawing and sets it as the
 * Source of the img element. GetDrawingImage is static and public, so it can be used without a
 * control instance. It returns null for None, for a missing resource, and for content that fails
 * to parse or is not a Drawing.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace IXDELIA.Controls.XamlIcon
{
    /// <summary>
    /// XamlIcon.xaml 的交互逻辑
    /// </summary>
    public partial class XamlIcon : UserControl
    {
        /// <summary>
        /// Registered as "XamlImage" with a default of None; a value equal to the current one
        /// raises no callback, so an initial None leaves img unchanged.
        /// </summary>
        public static readonly DependencyProperty XamlProperty =
           DependencyProperty.Register("XamlImage",
             typeof(XamlEnum),
             typeof(XamlIcon),
            new PropertyMetadata(XamlEnum.None, OnXamlChanged));

        public XamlIcon()
        {
            InitializeComponent();
            // The control's content uses the control as its DataContext, while a binding set on the
            // control itself without a source resolves against the parent's data.
            var root = this.Content as FrameworkElement;
            if (root != null) root.DataContext = this;
        }

        public XamlEnum XamlImage
        {
            private get { return (XamlEnum)GetValue(XamlProperty); }
            set
            {
                SetValue(XamlProperty, value);
            }
        }

        private static void OnXamlChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var xamlIcon = d as XamlIcon;
            xamlIcon?.ChangeIcon();
        }
        private void ChangeIcon()
        {
            img.Source = GetDrawingImage(this.XamlImage);
        }

        /// <summary>
        /// 从Resource中获得XAML文件, 返回DrawingImage用以赋给Image的Source
        /// </summary>
        /// <param name="xamlEnum"></param>
        /// <returns></returns>
        public static DrawingImage GetDrawingImage(XamlEnum xamlEnum)
        {
            DrawingImage drawingImage = null;

            if (xamlEnum != XamlEnum.None)
            {
                var assembly = Assembly.GetExecutingAssembly();
                // The resource name is the assembly's simple name (the text before the first comma
                // of FullName) followed by ".XamlIcon.XImage.", the enum member's name and
                // ".xaml"; for assembly A and member V this gives "A.XamlIcon.XImage.V.xaml".
                var path = string.Format("{0}.XamlIcon.XImage.{1}.xaml",assembly.FullName.Split(',')[0], xamlEnum);

                using (var ms = assembly.GetManifestResourceStream(path))
                {
                    if (ms != null)
                    {
                        try
                        {
                            // Any parse error, or content that is not a Drawing, ends up in the
                            // empty catch and leaves the result null.
                            drawingImage = new DrawingImage((Drawing)XamlReader.Load(ms));
                        }
                        catch (Exception)
                        {
                        }
                    }

                }
            }
            return drawingImage;
        }
    }
}
