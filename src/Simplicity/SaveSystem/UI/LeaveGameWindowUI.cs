/*
 * Leave-game confirmation whose message includes the time since the last save. Setup reads
 * SecondsSinceLastSave from the gameplay data manager, or uses 0 when there is none. It splits the
 * value into whole minutes and seconds, pads each value below 10 with a leading zero, and inserts
 * the formatted time into the leave message.
 */
using MELRALIX.Saving;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using Dalmelix.Managers;

namespace Simplicity.SaveSystem.UI
{
    public class LeaveGameWindowUI : ModalWindowUI
    {
        // ===== FIELDS ===== //

        [SerializeField] private LocalizedString _leaveMessage = null;
        [SerializeField] private LocalizedString _timeMessage = null;
        [SerializeField] private TMP_Text _leaveMessageText = null;


        // ===== INITIALIZATION ===== //
        
        protected override void Setup(Config config)
        {
            base.Setup(config);

            var hasData = GameplayManager.TryGetManager<IGameplayDataManager>(out var gameplayDataManager);
            var seconds = hasData ? gameplayDataManager.SecondsSinceLastSave : 0f;
        
            // Example: 125.7 seconds gives "02" and "05". Minutes are not capped at 60, so 3700
            // seconds gives 61.
            var minutes = Mathf.FloorToInt(seconds / 60);
            var remainingSeconds = Mathf.FloorToInt(seconds % 60);

            var timeText = _timeMessage.GetLocalizedString(
                minutes < 10 ? "0" + minutes : (object)minutes, 
                remainingSeconds < 10 ? "0" + remainingSeconds : (object)remainingSeconds);
            _leaveMessageText.text = _leaveMessage.GetLocalizedString(timeText);
        }
    }
}
