/*
 * Asset holding credit text as ordered groups, each a localized title followed by localized lines;
 * CreditsUI builds its rows from these groups in list order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.UI.Settings
{
    [CreateAssetMenu(menuName = "UI/Create Credits Config")]
    public class CreditsData : ScriptableObject
    {
        public List<Group> Groups = new List<Group>();

        [System.Serializable]
        public class Group
        {
            public LocalizedString Title;
            public List<LocalizedString> Instances = new List<LocalizedString>();
        }
    }
}
