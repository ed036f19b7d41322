using IXDELIA.Controls.XamlIcon;

namespace IXDELIA.PriraDex.Utility.Interfaces
{
    /// <summary>
    /// View model of a page shown as a document tab. The tab title is bound to TitleKey and
    /// CultureName by name.
    /// </summary>
    public interface IDocumentViewModel
    {
        string TitleKey { get; }

        string Tooltip { get; }

        XamlEnum Icon { get; }

        string CultureName { get; }
    }
}
