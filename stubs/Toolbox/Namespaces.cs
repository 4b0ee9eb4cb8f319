// Stand-in for the Toolbox utility package: the game imports these namespaces but uses no type from them.
namespace Toolbox
{
    internal static class ToolboxNamespace { }
}

namespace Toolbox.Stats
{
    internal static class StatsNamespace { }
}

namespace Toolbox.Pooling
{
    internal static class PoolingNamespace { }
}
