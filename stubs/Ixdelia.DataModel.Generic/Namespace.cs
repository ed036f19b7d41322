// Stand-in for the maker's library Ixdelia.DataModel.Generic, which cannot be had. The project
// only imports its namespace (IXDELIA.PriraDex.Parameters' ParameterEditorViewModel, ParameterPDOMappingViewModel) and calls
// nothing of it, so this assembly holds no public member: the internal type below only declares
// the namespace.
namespace Ixdelia.DataModel.Generic
{
    internal static class NamespaceDeclaration
    {
    }
}
