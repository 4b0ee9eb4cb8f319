/*
 * Tutorial condition met the first time the general UI panel is shown. Setting up the condition
 * asks the tutorials manager to spawn the behaviour, which subscribes to the panel's `Showed`
 * event, reports fulfilment once, and detaches on disable.
 */
using System;
using PolymindGames.UISystem;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Tutorials
{
    [Serializable]
    public class GeneralWindowOpenCondition : ITutorialCondition
    {
        public void Setup(ITutorialsManager tutorialsManager)
        {
            tutorialsManager.SpawnConditionBehaviour<GeneralPanelOpenTutorialConditionBehaviour>(this);
        }
    }

    internal class GeneralPanelOpenTutorialConditionBehaviour : ITutorialConditionBehaviour
    {
        private UI.GeneralPanelUI _generalPanel;

        public override void Setup(ITutorialCondition condition)
        {
            base.Setup(condition);
            // The panel is looked up at setup, so it must already be registered with
            // `PlayerUIManager` when the tutorial spawns.
            _generalPanel = PlayerUIManager.GetPanel<UI.GeneralPanelUI>();
            _generalPanel.Showed += OnGeneralPanelShowed;
        }

        private void OnDisable()
        {
            if (_generalPanel != null)
            {
                _generalPanel.Showed -= OnGeneralPanelShowed;
            }
            _generalPanel = null;
        }

        private void OnGeneralPanelShowed()
        {
            // Detaches before reporting, so a later show cannot fire again while the component
            // awaits destruction.
            _generalPanel.Showed -= OnGeneralPanelShowed;
            OnConditionFulfilled();
        }
    }
}
