namespace Dalmelix.Vehicles.Variant
{
    /// <summary>
    /// Declares the namespace, which files of the game import without using a type from it.
    /// </summary>
    internal static class VariantNamespace
    {
    }
}
