/*
 * A unique asset with no data of its own, created from the asset menu.
 */
using UnityEngine;

namespace Dalmelix.Vehicles
{
    [CreateAssetMenu(menuName = "Gameplay/Create Slot Identifier")]
    public class SlotIdentifier : UniqueScriptableObject
    {}
}
