/*
 * Base for components that apply an AdditionalQualityConfiguration entry. On Start, and whenever
 * Unity's active quality level changes, it casts the level index to QualityLevel and looks up the
 * matching entry. It stores that entry in ActiveQualityConfiguration and passes it to the
 * subclass's SetQualityLevel. A level with no entry sets ActiveQualityConfiguration to null and
 * leaves the previously applied settings in place.
 */
using MELRALIX.Progress;
using UnityEngine;

namespace Dalmelix.Quality
{
    public abstract class BaseQualitySetter : MonoBehaviour
    {
        [SerializeField] private AdditionalQualityConfiguration _configuration;

        protected AdditionalQualityConfiguration.QualityConfiguration ActiveQualityConfiguration;
        
        public abstract void SetQualityLevel(QualityLevel level, AdditionalQualityConfiguration.QualityConfiguration configuration);
        
        private void Start()
        {
            // The Unity quality index is cast straight to QualityLevel, so the enum values have to
            // line up with the project's quality level order.
            var qualityLevel = (QualityLevel)UnityEngine.QualitySettings.GetQualityLevel();
            ActiveQualityConfiguration = _configuration.Get(qualityLevel);

            if (ActiveQualityConfiguration != null)
                SetQualityLevel(qualityLevel, ActiveQualityConfiguration);
        }

        protected virtual void OnEnable()
        {
            UnityEngine.QualitySettings.activeQualityLevelChanged += UpdateQualitySettings;
        }

        protected virtual void OnDisable()
        {
            UnityEngine.QualitySettings.activeQualityLevelChanged -= UpdateQualitySettings;
        }

        private void UpdateQualitySettings(int previous, int current)
        {
            ActiveQualityConfiguration = _configuration.Get((QualityLevel)current);

            if (ActiveQualityConfiguration != null)
                SetQualityLevel((QualityLevel)current, ActiveQualityConfiguration);
        }
    }
}
