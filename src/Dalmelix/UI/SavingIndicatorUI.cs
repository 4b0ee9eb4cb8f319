/*
 * Pushes a UI context onto the player UI manager while a save is running: it is pushed on the save
 * manager's start event and popped on its completion event.
 */
using Dalmelix.Managers;
using MELRALIX;
using PolymindGames.UISystem;
using Simplicity.SaveSystem.UI;

namespace Dalmelix.UI
{
    public class SavingIndicatorUI : PlayerUIBehaviour
    {
        [UnityEngine.SerializeField]
        private UIContextGroup _uiContext;

        /// <summary>
        /// Subscribing on attachment and unsubscribing on detachment keeps both handlers bound only
        /// while this behaviour is attached.
        /// </summary>
        protected override void OnAttachment()
        {
            MELRALIX.Game.Instance.SaveManager.SaveStarted += SaveStarted;
            MELRALIX.Game.Instance.SaveManager.SaveCompleted += SaveCompleted;
        }

        protected override void OnDetachment()
        {
            MELRALIX.Game.Instance.SaveManager.SaveStarted -= SaveStarted;
            MELRALIX.Game.Instance.SaveManager.SaveCompleted -= SaveCompleted;
        }

        private void SaveStarted(ISaveData save)
        {
            PlayerUIManager.PushContext(_uiContext);
        }

        private void SaveCompleted(ISaveData save)
        {
            PlayerUIManager.PopContext(_uiContext);
        }
    }
}
