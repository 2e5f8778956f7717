// The studio's namespaces that the game only imports with using directives; each needs one
// declaration to exist.

namespace Velrerio.TileBoard
{
	internal static class NamespaceMarker { }
}

namespace Velrerio.ChoreographyTools
{
	internal static class NamespaceMarker { }
}

namespace CoreTech.NativeUtilities
{
	internal static class NamespaceMarker { }
}
