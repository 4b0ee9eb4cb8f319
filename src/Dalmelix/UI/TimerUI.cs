/*
 * Shows a countdown as text and as a progress bar that either fills up or drains as the seconds
 * fall.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Dalmelix.UI
{
    public class TimerUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text _timer;
        [SerializeField] private Image _progressBar;

        [SerializeField] private Mode _mode;

        private enum Mode
        {
            Fill,
            Remove
        }

        public void Set(float seconds, float totalSeconds)
        {
            // With 30 of 120 seconds left, Fill gives 0.75 and Remove gives 0.25; the ratio is
            // clamped to 0..1.
            _progressBar.fillAmount = _mode switch
            {
                Mode.Fill => 1f - Mathf.Clamp01(seconds / totalSeconds),
                Mode.Remove => Mathf.Clamp01(seconds / totalSeconds),
                _ => 0f
            };

            // Max keeps the formatted value non-negative, so -3 seconds becomes -2.5 and then
            // displays as 0.
            _timer.text = StringFormater.FormatToMinutes(Mathf.Max(0f, seconds + 0.5f));
        }
    }
}
