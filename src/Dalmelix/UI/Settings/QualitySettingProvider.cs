/*
 * Cycles through four quality levels shown by localized names. No OnValueChanged is given, so
 * picking a level changes nothing until Save stores it and calls SetQualityLevel; Revert has
 * nothing to undo.
 */
using MELRALIX.Progress;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.UI.Settings
{
    public class QualitySettingProvider : GenericSettingProvider<QualityLevel>
    {
        [SerializeField] private LocalizedString[] m_Names = new LocalizedString[4];

        public override void Revert() {}
        public override void Save()
        {
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Quality.Level = Value;
            MELRALIX.Game.Instance.Preferences.SetQualityLevel();
        }

        /// <summary>
        /// Indexes m_Names by the level's integer value. OnValidate replaces the array with four
        /// empty entries whenever its length differs from four, dropping names already set.
        /// </summary>
        protected override string GetDisplayValue(QualityLevel value) => m_Names[(int)value].GetLocalizedString();
        protected override QualityLevel GetValue() => MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Quality.Level;

        protected override List<QualityLevel> GetValues() => new List<QualityLevel>() 
        { 
            QualityLevel.Low, QualityLevel.Medium, QualityLevel.High, QualityLevel.Ultra 
        };

        private void OnValidate()
        {
            if (m_Names.Length != 4)
                m_Names = new LocalizedString[4];
        }
    }
}
