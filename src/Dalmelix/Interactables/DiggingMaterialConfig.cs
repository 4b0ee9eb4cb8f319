using UnityEngine;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// A material that can be dug from a pile and carried on a shovel; known by its unique id.
    /// </summary>
    [CreateAssetMenu(menuName = "Gameplay/Create Digging Material")]
    public class DiggingMaterialConfig : UniqueScriptableObject
    {
    }
}
