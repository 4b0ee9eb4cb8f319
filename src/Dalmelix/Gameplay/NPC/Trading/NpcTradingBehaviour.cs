using System.Collections.Generic;
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Gameplay.NPC.Trading
{
    /// <summary>
    /// A trade an NPC offers: when every filter accepts the character, interacting runs the
    /// trade actions in order.
    /// </summary>
    public class NpcTradingBehaviour : NpcInteractableBehaviour
    {
        [SerializeReference] private List<ITradingFilter> _filters = new();
        [SerializeReference] private List<ITradingAction> _actions = new();

        public override bool IsInteractionEnabled(ICharacter character)
        {
            if (!base.IsInteractionEnabled(character))
                return false;

            foreach (var filter in _filters)
            {
                if (filter != null && !filter.IsValid(this, character))
                    return false;
            }

            return true;
        }

        public override void OnInteract(ICharacter character)
        {
            foreach (var action in _actions)
                action?.Trade(this, character);
        }
    }
}
