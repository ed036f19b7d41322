// Stand-in for Prism 7 (not the real library): Prism.Services.Dialogs, which the program only imports.
namespace Prism.Services.Dialogs
{
    /// <summary>The button a dialog was closed with.</summary>
    public enum ButtonResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7,
    }
}
