// Stand-in for a UI framework package's UnityEngine.Framework.UI namespace: imported by the game, no type used.
namespace UnityEngine.Framework.UI
{
    internal static class FrameworkUINamespace { }
}
