// Stand-in for the ToolbarExtension editor package: the game imports the namespace but uses no type from it.
namespace ToolbarExtension
{
    internal static class ToolbarExtensionNamespace { }
}
