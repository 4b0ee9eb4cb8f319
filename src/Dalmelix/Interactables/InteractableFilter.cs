using System.Collections.Generic;
using Dalmelix.Player;
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Interactables
{
    [System.Serializable]
    public class InteractableFilter
    {
        /// <summary>
        /// SerializeReference lets the list hold instances of different filter classes in one
        /// serialized list.
        /// </summary>
        [SerializeReference] private List<IInteractableFilter> m_Filters = new List<IInteractableFilter>();

        public void Add(IInteractableFilter filter)
        {
            m_Filters.Add(filter);
        }
        
        public void Remove(IInteractableFilter filter)
        {
            m_Filters.Remove(filter);
        }
        
        /// <summary>
        /// All filters must pass: it stops at the first one that fails, and an empty list passes.
        /// </summary>
        public bool IsValid(IInteractable interactable, ICharacter character)
        {
            foreach (IInteractableFilter filter in m_Filters)
            {
                if (!filter.IsValid(interactable, character))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
