/*
 * Base behaviour that forwards locale changes to an overridable OnLocaleChanged while enabled, and
 * offers setters that skip null text or image references.
 */
using System.Diagnostics.Tracing;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace Dalmelix.UI
{
    public class UIMonoBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Subclasses that override OnEnable or OnDisable must call base to keep the locale
        /// subscription balanced.
        /// </summary>
        protected virtual void OnEnable()
        {
            LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
        }

        protected virtual void OnDisable()
        {
            LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;
        }

        public void SetTextSafe(TMP_Text text, string message)
        {
            if (text != null)
                text.text = message;
        }

        public void SetImageSafe(Image image, Sprite sprite)
        {
            if (image != null)
                image.sprite = sprite;
        }

        private void OnSelectedLocaleChanged(UnityEngine.Localization.Locale locale)
        {
            OnLocaleChanged();
        }

        protected virtual void OnLocaleChanged()
        {

        }
    }
}
