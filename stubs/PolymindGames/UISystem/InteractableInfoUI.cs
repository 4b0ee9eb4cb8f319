// Stand-in for PolymindGames' hover info UI (framework): shows the hovered object on the highest-priority info display that accepts it.
using System.Collections.Generic;
using UnityEngine;

namespace PolymindGames.UISystem
{
    public class InteractableInfoUI : PlayerUIBehaviour
    {
        private readonly List<IInteractableInfoDisplay> m_Displays = new();
        private InteractionHandler m_Handler;
        private IInteractableInfoDisplay m_Active;
        private IHoverable m_Hoverable;

        protected override void OnAttachment()
        {
            m_Displays.Clear();
            m_Displays.AddRange(GetComponentsInChildren<IInteractableInfoDisplay>(true));
            m_Displays.Sort((a, b) => b.Priority.CompareTo(a.Priority));

            m_Handler = GetModule<InteractionHandler>();
            if (m_Handler != null)
                m_Handler.HoverableChanged += OnHoverableChanged;
        }

        protected override void OnDetachment()
        {
            if (m_Handler != null)
                m_Handler.HoverableChanged -= OnHoverableChanged;

            OnHoverableChanged(null);
            m_Handler = null;
        }

        private void OnHoverableChanged(IHoverable hoverable)
        {
            if (m_Hoverable != null)
                m_Hoverable.HoverableStateChanged -= OnHoverableStateChanged;

            m_Hoverable = hoverable;
            if (hoverable != null)
                hoverable.HoverableStateChanged += OnHoverableStateChanged;

            IInteractableInfoDisplay display = hoverable == null ? null : m_Displays.Find(d => d.IsValid(hoverable));
            if (display != m_Active)
            {
                m_Active?.HideInfo();
                m_Active = display;
                display?.ShowInfo(hoverable);
            }

            display?.UpdateInfo(hoverable);
        }

        private void OnHoverableStateChanged() => m_Active?.UpdateInfo(m_Hoverable);
    }
}
