/*
 * Holds the interactables layer name in a static field that can be changed at runtime.
 */
namespace MELRALIX
{
    public static class EditorVariables
    {
        public static string INTERACTABLES_LAYER = "Interactables";
    }
}
