using PolymindGames;
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// Interactable that shows a localized message to the player each time it is used.
    /// </summary>
    public class MessageExtendedInteractable : ExtendedInteractable
    {
        [SerializeField] private LocalizedString m_Message;
        [SerializeField] private MessageType m_MessageType;

        protected override void OnInteracted(ICharacter character)
        {
            if (m_Message == null || m_Message.IsEmpty)
                return;

            MessagesDisplayer.PushMessage(m_Message.GetLocalizedString(), m_MessageType);
        }
    }
}
