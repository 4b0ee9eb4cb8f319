// Stand-in for PolymindGames' interaction handler module (framework): hover target, filters and hover lockers; the host picks the target.
using System.Collections.Generic;
using UnityEngine.Events;

namespace PolymindGames
{
    public interface IInteractionHandler : ICharacterModule
    {
        IHoverable Hoverable { get; }
        void AddInteractionFilter(IInteractionFilter filter);
        void RemoveInteractionFilter(IInteractionFilter filter);
        void AddHoverLocker(UnityEngine.Object locker);
        void RemoveHoverLocker(UnityEngine.Object locker);
    }

    public class InteractionHandler : CharacterBehaviour, IInteractionHandler
    {
        private readonly List<IInteractionFilter> m_Filters = new();
        private readonly List<UnityEngine.Object> m_HoverLockers = new();
        private IHoverable m_Target;

        public IHoverable Hoverable { get; private set; }

        public event UnityAction<IHoverable> HoverableChanged;

        public void AddInteractionFilter(IInteractionFilter filter)
        {
            if (filter != null && !m_Filters.Contains(filter))
                m_Filters.Add(filter);

            Refresh();
        }

        public void RemoveInteractionFilter(IInteractionFilter filter)
        {
            m_Filters.Remove(filter);
            Refresh();
        }

        public void AddHoverLocker(UnityEngine.Object locker)
        {
            if (!m_HoverLockers.Contains(locker))
                m_HoverLockers.Add(locker);

            Refresh();
        }

        public void RemoveHoverLocker(UnityEngine.Object locker)
        {
            m_HoverLockers.Remove(locker);
            Refresh();
        }

        // Plays the view raycast: what the character now looks at (null for nothing).
        public void SetHoverTarget(IHoverable target)
        {
            m_Target = target;
            Refresh();
        }

        // Plays the interact button: interacts with the hovered object if it allows it.
        public bool Interact()
        {
            if (Hoverable is not IInteractable interactable || !interactable.IsInteractionEnabled(Character))
                return false;

            interactable.OnInteract(Character);
            return true;
        }

        private void Refresh()
        {
            IHoverable hoverable = CanHover(m_Target) ? m_Target : null;
            if (ReferenceEquals(hoverable, Hoverable))
                return;

            if (Hoverable != null && !(Hoverable is UnityEngine.Object previous && !previous))
                Hoverable.OnHoverEnd(Character);

            Hoverable = hoverable;
            hoverable?.OnHoverStart(Character);
            HoverableChanged?.Invoke(hoverable);
        }

        private bool CanHover(IHoverable target)
        {
            m_HoverLockers.RemoveAll(locker => locker == null);
            if (target == null || (target is UnityEngine.Object obj && !obj) || !target.IsHoverable || m_HoverLockers.Count > 0)
                return false;

            foreach (IInteractionFilter filter in m_Filters)
            {
                if (!filter.IsValid(target))
                    return false;
            }

            return true;
        }
    }
}
