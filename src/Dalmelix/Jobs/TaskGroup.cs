/*
 * Asset describing the header of a task group. Spawn instantiates the prefab under a given parent,
 * sets its icon and localized title, and returns the LayoutGroupUI on the spawned root.
 */
using UnityEngine;

namespace Dalmelix.Jobs
{
    using TMPro;
    using global::Dalmelix.UI;

    [CreateAssetMenu(menuName = "Gameplay/Jobs/Create Tasks Group")]
    public class TaskGroup : ScriptableObject
    {
        [SerializeField] private Sprite m_Icon;
        [SerializeField] private UnityEngine.Localization.LocalizedString m_Title;
        [SerializeField] private GameObject m_Prefab;

        public LayoutGroupUI Spawn(RectTransform parent)
        {
            var spawned = Instantiate(m_Prefab, parent);
            // GetComponentInChildren searches the root first, so the first Image found in that
            // order receives the icon.
            spawned.GetComponentInChildren<UnityEngine.UI.Image>().sprite = m_Icon;

            var localize = spawned.GetComponentInChildren<UnityEngine.Localization.Components.LocalizeStringEvent>();
            localize.StringReference = m_Title;
            // Refreshes straight away so the text matches the new title reference without waiting
            // for a later update.
            localize.RefreshString();

            return spawned.GetComponent<LayoutGroupUI>();
        }
    }
}
