// Stand-in for third-party libraries that the game only imports with using directives and never
// calls: DOTween (DG.Tweening), MiniJSON, fastJSON, Zoo, DalraTec, SerializableStateMachine and
// Zenmetor.Localization. Each namespace needs one declaration to exist.

namespace DG.Tweening
{
	internal static class NamespaceMarker { }
}

namespace MiniJSON
{
	internal static class NamespaceMarker { }
}

namespace fastJSON
{
	internal static class NamespaceMarker { }
}

namespace Zoo
{
	internal static class NamespaceMarker { }
}

namespace DalraTec
{
	internal static class NamespaceMarker { }
}

namespace SerializableStateMachine
{
	internal static class NamespaceMarker { }
}

namespace Zenmetor.Localization
{
	internal static class NamespaceMarker { }
}
