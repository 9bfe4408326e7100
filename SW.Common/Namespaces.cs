// The first commit's files import these namespaces; a using directive needs a type in each.
namespace SW.Common.Logging { internal static class NamespaceMarker { } }
namespace SW.Common.Extensions { internal static class NamespaceMarker { } }
namespace SW.Common.Strings { internal static class NamespaceMarker { } }
namespace SW.Common.SolidworksThread { internal static class NamespaceMarker { } }
namespace SW.Common.ApplicationFactory { internal static class NamespaceMarker { } }
namespace SW.Common.Helpers.Validate { internal static class NamespaceMarker { } }
