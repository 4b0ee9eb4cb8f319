// Stand-in for the ScriptableArchitecture.Data namespace of the scriptable-architecture package: imported by the game, no type used.
namespace ScriptableArchitecture.Data
{
    internal static class ScriptableArchitectureDataNamespace { }
}
