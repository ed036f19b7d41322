// Stand-in for Prism 7 (not the real library): Prism.Services.Dialogs, which the program only
// imports and calls nothing of, so the internal type below only declares the namespace.
namespace Prism.Services.Dialogs
{
    internal static class NamespaceDeclaration
    {
    }
}
