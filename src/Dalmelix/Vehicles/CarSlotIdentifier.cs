/*
 * Defines a ScriptableObject asset that names a kind of slot with a localized label.
 * CarPartSlot.IsRequired reads its IsRequired flag, and parts match slots by this identifier.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.Vehicles
{
    [CreateAssetMenu(menuName = "Gameplay/Car/Create Car Slot Identifier")]
    public class CarSlotIdentifier : UniqueScriptableObject
    {
        [SerializeField]
        private LocalizedString m_Identifier;
        public bool IsRequired;

        public string Name =>
            m_Identifier.GetLocalizedString();
    }
}
