/*
 * Holds a list of item definitions that the component stands for. The component registers with the
 * level manager's identifier list while it is enabled and unregisters on disable. The Has
 * overloads check the list against a single definition, a single reference, or a whole list, and
 * the two list overloads use different rules.
 */
using System.Collections.Generic;
using Dalmelix.Managers;
using PolymindGames;
using PolymindGames.InventorySystem;
using PolymindGames.SaveSystem;
using UnityEngine;

namespace Dalmelix.Interactables
{
    public class ItemIdentifier : MonoBehaviour, IItemIdentifier
    {
        public IEnumerable<DataIdReference<ItemDefinition>> Definitions => m_ItemDefinition;

        [SerializeField,
         DataReferenceDetails(HasLabel = true, HasIcon = true)]
        private List<DataIdReference<ItemDefinition>> m_ItemDefinition;
        private ILevelManager _levelManager;
        /// <summary>
        /// If gameplay is not ready yet, registration waits for the Initialized event; this handler
        /// is removed again on disable.
        /// </summary>
        private void OnEnable()
        {
            if (GameplayManager.IsInitialized)
            {
                Setup();
            }
            else
            {
                GameplayManager.Initialized += Setup;
            }
        }

        private void OnDisable()
        {
            // Removing the handler is harmless even when Setup was called directly and never
            // subscribed.
            GameplayManager.Initialized -= Setup;
            // A manager is held only if Setup found one, so unregistering is skipped when
            // registration never happened.
            if(_levelManager!=null)
                _levelManager.UnregisterIdentifier(this);
            _levelManager = null;
        }

        private void Setup()
        {
            // If no level manager is available, the identifier simply stays unregistered.
            if (GameplayManager.TryGetManager(out _levelManager))
            {
                _levelManager.RegisterIdentifier(this);
            }
        }

        public bool Has(ItemDefinition definition)
        {
            foreach (DataIdReference<ItemDefinition> item in m_ItemDefinition)
            {
                // Matches on the resolved Def, unlike the overload below, which compares whole
                // references with Equals.
                if (item.Def == definition)
                    return true;
            }
            return false;
        }
        public bool Has(DataIdReference<ItemDefinition> definition)
        {
            foreach (DataIdReference<ItemDefinition> item in m_ItemDefinition)
            {
                if (item.Equals(definition))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true if at least one given definition is present, and false for an empty list.
        /// The loop does not stop at the first match.
        /// </summary>
        public bool Has(List<ItemDefinition> definitions)
        {
            bool has = false;
            foreach (ItemDefinition def in definitions)
            {
                if (Has(def))
                    has = true;
            }
            return has;
        }
        /// <summary>
        /// Returns true only if every given reference is present, so an empty list gives true,
        /// unlike the ItemDefinition list overload.
        /// </summary>
        public bool Has(List<DataIdReference<ItemDefinition>> definitions)
        {
            foreach (DataIdReference<ItemDefinition> def in definitions)
            {
                if (!Has(def))
                    return false;
            }
            return true;
        }

   
    }
}
