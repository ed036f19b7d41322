/*
 * Lets the tooltip open only when trimming is on and the text does not fit. The check compares the
 * laid-out width with the width the text would need in unlimited space.
 */
using System.Windows;
using System.Windows.Controls;

namespace IXDELIA.Controls.UserControls
{
    /// <summary>
    /// 仅在文本被截断时显示提示框的文本块
    /// </summary>
    public class ESTextBlock : TextBlock
    {

        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            if (TextTrimming != TextTrimming.None)
            {
                //关键位置，只有文本被截断时才显示提示框。
                e.Handled = !IsTextTrimmed();
            }
        }
        private bool IsTextTrimmed()
        {
            // Measuring with infinite size makes DesiredSize the untrimmed text width. For
            // example, ActualWidth 80 against a desired 120 counts as trimmed, so the tooltip
            // opens.
            Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return ActualWidth < DesiredSize.Width;  //实际宽度小于内容完全展开所需宽度时返回true，否则返回false
        }
    }
}
