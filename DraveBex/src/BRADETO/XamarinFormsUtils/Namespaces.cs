// Namespaces of this library that the app names in using lines only.
namespace BRADETO.XamarinFormsUtils.Utility
{
    internal static class NamespaceMarker
    {
    }
}

namespace BRADETO.XamarinFormsUtils.Utils
{
    internal static class NamespaceMarker
    {
    }
}
