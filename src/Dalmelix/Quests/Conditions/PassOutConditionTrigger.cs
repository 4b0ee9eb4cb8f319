/*
 * Meets the quest condition when the local player passes out. The drugs module is taken from the
 * local player when enabled, and its OnPassOut event is hooked.
 */
using Dalmelix.Player;
using PolymindGames;

namespace Dalmelix.Quests.Conditions
{
    [UnityEngine.AddComponentMenu("Quest Conditions/Pass Out Drinking Alcohol")]
    public class PassOutConditionTrigger : BaseQuestConditionTrigger
    {
        PolymindGames.Player _player;
        IDrugsModule _drugsModule;
        
        public override void OnTriggerEnabled()
        {
            // Requires a local player with a drugs module to exist when the trigger is enabled.
            _player = PolymindGames.Player.LocalPlayer;
            _player.GetModule(out _drugsModule);
            _drugsModule.OnPassOut += OnPassOut;
        }

        public override void OnTriggerDisabled()
        {
            if (_drugsModule != null)
                _drugsModule.OnPassOut -= OnPassOut;
        }
        
        void OnPassOut()
        {
            OnConditionMeet();
        }
    }
}
