/*
 * Lets code set a progress panel's title, icon and fill bar, and show or hide it by toggling its
 * own GameObject.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.UI.Gameplay
{
    /// <summary>
    /// Simple universal progress panel UI.
    /// </summary>
    public class ProgressPanelUI : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _title;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Image _progressFill;

        public void SetTitle(string title)
        {
            _title.text = title;
        }

        public void SetIcon(Sprite icon)
        {
            _icon.sprite = icon;
        }

        public void SetProgress(float progress)
        {
            // Clamping keeps the fill within 0..1, so 1.4 shows a full bar and -0.2 an empty one.
            _progressFill.fillAmount = Mathf.Clamp01(progress);
        }

        public void SetVisible(bool visible)
        {
            // Hiding also hides all child objects.
            gameObject.SetActive(visible);
        }
    }
}
