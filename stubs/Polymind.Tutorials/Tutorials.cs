// Stand-in for the Polymind tutorials package: the game imports the namespace but uses no type from it.
namespace Polymind.Tutorials
{
    internal static class TutorialsNamespace { }
}
