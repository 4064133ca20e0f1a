// Stand-in for SharePoint (see FarmStore.cs): the project's files import these namespaces and use no type
// from them; an internal marker makes each namespace exist.
namespace Microsoft.SharePoint.WebControls { internal static class NamespaceMarker { } }
namespace Microsoft.SharePoint.WebPartPages { internal static class NamespaceMarker { } }
namespace Microsoft.SharePoint.Security { internal static class NamespaceMarker { } }
namespace Microsoft.SharePoint.Administration.AccessControl { internal static class NamespaceMarker { } }
