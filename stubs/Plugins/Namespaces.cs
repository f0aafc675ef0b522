// The game's files import these plug-ins' namespaces but use nothing from them.
namespace P31RestKit
{
    internal static class NamespaceMarker
    {
    }
}

namespace GalleryAndContactBrowser
{
    internal static class NamespaceMarker
    {
    }
}
