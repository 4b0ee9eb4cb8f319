/*
 * Keeps the CanvasScaler's width/height match in step with the screen. On enable and on every
 * resolution change event it sets the match to 1 (height) when the aspect is at least 16:9, and to
 * 0 (width) otherwise.
 */
using MELRALIX.Progress;
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.UI
{
    public class CanvasScalerMatchAspectFitter : MonoBehaviour
    {
        private const float DEFAULT_ASPECT = 16f / 9f;
        [SerializeField] private CanvasScaler _scaler = null!;
        private float _currentAspect;

        private void OnEnable()
        {
            UpdateAspectFitter();
            UserPreferences preferences = MELRALIX.Game.Instance.Preferences;
            preferences.ResolutionChanged += UpdateAspectFitter;
        }
        

        private void OnDisable() => MELRALIX.Game.Instance.Preferences.ResolutionChanged -= UpdateAspectFitter;

        private void UpdateAspectFitter()
        {
            _currentAspect = (float) Screen.width / Screen.height;
            // A 2560x1080 screen gives 2.37, so the match is 1; a 1280x1024 screen gives 1.25, so
            // it is 0.
            _scaler.matchWidthOrHeight = _currentAspect >= DEFAULT_ASPECT ? 1f : 0;
        }

        private void Reset()
        {
            _scaler = GetComponent<CanvasScaler>();
        }
    }
}
