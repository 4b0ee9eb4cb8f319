/*
 * Customer asset holding a localized display name, portrait, spawnable prefab and a flag marking
 * the local player as the customer.
 */
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.Jobs
{
    [CreateAssetMenu(menuName = "Gameplay/Jobs/Create NPC Data")]
    public class NPCData : ScriptableObject
    {
        [SerializeField] private LocalizedString m_DisplayName;
        [SerializeField] private Sprite m_Photo;
        [SerializeField] private GameObject m_Prefab;
        [SerializeField] private bool m_IsLocalPlayer;

        /// <summary>
        /// The localized string is resolved again on every read rather than cached.
        /// </summary>
        public string Name => m_DisplayName.GetLocalizedString();
        public Sprite Portrait => m_Photo;
        public GameObject Prefab => m_Prefab;
        public bool IsLocalPlayer => m_IsLocalPlayer;
    }
}
