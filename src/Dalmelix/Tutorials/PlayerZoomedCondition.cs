/*
 * Tutorial condition met the first time the local player zooms in. The behaviour subscribes to the
 * player's look handler `ZoomChanged` event, and `OnDisable` detaches it.
 */
using System;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Tutorials
{
    [Serializable]
    public class PlayerZoomedCondition : ITutorialCondition
    {

        public void Setup(ITutorialsManager tutorialsManager)
        { 
            tutorialsManager.SpawnConditionBehaviour<PlayerZoomedConditionBehaviour>(this);
        }
    }

    internal class PlayerZoomedConditionBehaviour : ITutorialConditionBehaviour
    {
        PolymindGames.ILookHandler _lookHandler;

        public override void Setup(ITutorialCondition condition)
        { 
            base.Setup(condition);
            PolymindGames.Player.LocalPlayer.GetModule(out _lookHandler);
            
            _lookHandler.ZoomChanged += OnZoomChanged;
        }

        private void OnDisable()
        {
            if(_lookHandler != null)
            {
                _lookHandler.ZoomChanged -= OnZoomChanged;
            }
            _lookHandler = null;
        }

        private void OnZoomChanged(bool zoomed)
        {
            // Only a change to zoomed counts; zooming out is ignored and the subscription stays.
            if (zoomed)
            {
                _lookHandler.ZoomChanged -= OnZoomChanged;
                OnConditionFulfilled();
 
            }
        }
    }
}
