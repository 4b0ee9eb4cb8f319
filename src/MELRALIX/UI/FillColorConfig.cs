using UnityEngine;

namespace MELRALIX.UI
{
    /// <summary>
    /// Colour asset for a timer fill. DismantleUI only references it; nothing reads it yet.
    /// </summary>
    [CreateAssetMenu(menuName = "UI/Create Fill Color Config")]
    public class FillColorConfig : ScriptableObject
    {
    }
}
