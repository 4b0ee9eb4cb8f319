/*
 * Meets the quest condition when the local player zooms in. The player's look handler is fetched
 * on enable and its ZoomChanged event is hooked.
 */
using PolymindGames;

namespace Dalmelix.Quests.Conditions
{
    [UnityEngine.AddComponentMenu("Quest Conditions/Player Zoomed")]
    public class PlayerZoomedConditionTrigger : BaseQuestConditionTrigger
    {
        private ILookHandler _lookHandler;
        
        public override void OnTriggerEnabled()
        {
            PolymindGames.Player.LocalPlayer.GetModule(out _lookHandler);
            _lookHandler.ZoomChanged += OnZoomChanged;
        }

        public override void OnTriggerDisabled()
        {
            if (_lookHandler != null)
                _lookHandler.ZoomChanged -= OnZoomChanged;
            
            _lookHandler = null;
        }

        /// <summary>
        /// Only a change to zoomed counts. A change back out, with zoomed false, is ignored.
        /// </summary>
        void OnZoomChanged(bool zoomed)
        {
            if (zoomed)
                OnConditionMeet();
        }
    }
}
