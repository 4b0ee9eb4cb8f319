/*
 * Tutorial condition met the first time the local player drops a held item. Setup gets the holding
 * module from the local player and subscribes to `OnDrop`; the handler detaches and reports
 * fulfilment, and `OnDisable` detaches if the component goes away first.
 */
using System;
using Dalmelix.Player;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Tutorials
{
    [Serializable]
    public class PlayerDroppedItemCondition : ITutorialCondition
    {
        public void Setup(ITutorialsManager tutorialsManager)
        {
            tutorialsManager.SpawnConditionBehaviour<PlayerDroppedItemConditionBehaviour>(this);
        }

    }
    
    internal class PlayerDroppedItemConditionBehaviour : ITutorialConditionBehaviour
    {
            private IHoldingModule _holdingModule;
        
            public override void Setup(ITutorialCondition condition)
            {
                base.Setup(condition);
            
                PolymindGames.Player.LocalPlayer.GetModule(out _holdingModule);
            
                _holdingModule.OnDrop += OnDrop;
            }

            private void OnDisable()
            {
                if (_holdingModule != null)
                {
                    _holdingModule.OnDrop -= OnDrop;
                }
                _holdingModule = null;
            }
            
            private void OnDrop()
            {
                // Detaching before reporting ensures a second drop before the deferred destroy
                // cannot report again.
                _holdingModule.OnDrop -= OnDrop;
                OnConditionFulfilled();
            }
    }
}
