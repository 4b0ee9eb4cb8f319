/*
 * Holds the authoring data for one car part as a Unity asset. This covers the shop-facing name,
 * description, price and icon, the prefab spawned into the world, and the lists of slot and car
 * identifiers the part fits. Compatibility queries read those lists directly, and the decoration
 * toggle exposes an on/off flag with a bonus value. Universality is judged at call time against
 * the original car versions in the game database.
 */
using System.Collections.Generic;
using System.Linq;
using Dalmelix.UI.Shop;
using MELRALIX.Components;
using Toolbox.Stats;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace Dalmelix.Vehicles
{
    [CreateAssetMenu(menuName = "Gameplay/Car/Create Car Part")]
    public class CarPart : UniqueScriptableObject, IShopItem
    {
        [Space] [SerializeField] private bool m_IsShopLocked;

        [SerializeField] [FormerlySerializedAs("MatchingSlots")]
        private List<CarSlotIdentifier> m_MatchingSlots = new();

        [SerializeField] [FormerlySerializedAs("MatchingCars")]
        private List<CarIdentifier> m_MatchingCars = new();

        [SerializeField] private LocalizedString m_PartName;
        [SerializeField] private LocalizedString m_PartDescription;
        [SerializeField] private ToggableFloat Decoration = new();

        [SerializeField] private int m_Price;
        [SerializeField] private Sprite m_Icon;

        public GameObject Prefab;

        public bool IsShopLocked => m_IsShopLocked;

        public bool HasName => m_PartName is not null && !m_PartName.IsEmpty;
        public string ShopName => !m_PartName.IsEmpty ? m_PartName.GetLocalizedString() : string.Empty;

        public bool HasDescription => m_PartDescription is not null && !m_PartDescription.IsEmpty;
        public string ShopDescription => !m_PartDescription.IsEmpty ? m_PartDescription.GetLocalizedString() : string.Empty;
        public int Price => m_Price;
        public Sprite Icon => m_Icon;

        public IEnumerable<CarSlotIdentifier> MatchingSlots => m_MatchingSlots;

        public IEnumerable<CarIdentifier> MatchingCars => m_MatchingCars;

        public bool IsDecoration => Decoration.Enabled;

        public float DecorationBonus => Decoration.Value;

        public GameObject SpawnPrefab(Vector3 position, Quaternion rotation)
        {
            return Prefab.InstantiateSafe(position, rotation);
        }

        public bool IsSlotMatching(CarSlotIdentifier slot)
        {
            return m_MatchingSlots.Contains(slot);
        }

        public bool IsCarMatching(CarIdentifier carIdentifier)
        {
            // Matching goes through the identifier's own Equals, whereas IsSlotMatching relies on
            // the list's default equality comparer.
            return m_MatchingCars.Exists(carIdentifier.Equals);
        }

        public bool HasMatchingCars(CarPart otherPart)
        {
            // Returns true as soon as the other part accepts any of this part's cars; an empty
            // list gives false.
            foreach (var car in m_MatchingCars)
            {
                if (otherPart.IsCarMatching(car)) return true;
            }

            return false;
        }

        public void SetMatchingSlots(List<CarSlotIdentifier> slots)
        {
            // Keeps the given list object itself, so any later changes the caller makes to it show
            // up here.
            m_MatchingSlots = slots;
        }

        public bool IsUniversal()
        {
            var origianlCars = MELRALIX.Game.Instance.Database.Scriptables.GetAll<CarIdentifier>()
                .Where(x => x.IsOriginalVersion);

            // Only counts are compared: with three original car versions, a part listing three
            // cars counts as universal whichever entries they are.
            return m_MatchingCars.Count == origianlCars.Count();
        }

        private void OnValidate()
        {
            // Unity calls this when the asset changes in the editor; restoring an empty list keeps
            // IsSlotMatching from reading null.
            if (m_MatchingSlots == null)
            {
                m_MatchingSlots = new List<CarSlotIdentifier>();
            }
        }
    }
}
