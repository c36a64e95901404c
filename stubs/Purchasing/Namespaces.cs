// Stand-in for Unity IAP: IAPManager has `using UnityEngine.Purchasing.Default;` and `using
// UnityEngine.Purchasing.Security;` but calls nothing from them (no receipt validator is called). These internal
// markers only make the two namespaces exist so that the first-commit usings compile.
namespace UnityEngine.Purchasing.Default
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.Purchasing.Security
{
    internal static class NamespaceMarker
    {
    }
}
