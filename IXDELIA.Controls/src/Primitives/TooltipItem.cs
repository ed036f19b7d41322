namespace IXDELIA.Controls.Primitives
{
    /// <summary>
    /// 带工具提示的项
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class TooltipItem<T>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="item">项</param>
        public TooltipItem(T item) : this(item, item.ToString(), item.ToString()) { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="item">项</param>
        /// <param name="label">标签文本</param>
        /// <param name="tooltip">提示文本</param>
        public TooltipItem(T item, string label, string tooltip)
        {
            // The single-argument constructor calls item.ToString(), so passing a null item
            // throws.
            Item = item;
            Label = label;
            Tooltip = tooltip;
        }

        /// <summary>
        /// 项
        /// </summary>
        public T Item { get; }
        /// <summary>
        /// 标签文本
        /// </summary>
        public string Label { get; }
        /// <summary>
        /// 提示文本
        /// </summary>
        public string Tooltip { get; }
    }
}
