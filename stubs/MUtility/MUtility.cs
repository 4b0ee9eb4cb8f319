// Stand-in for the MUtility package: the game imports the namespace but uses no type from it.
namespace MUtility
{
    internal static class MUtilityNamespace { }
}
