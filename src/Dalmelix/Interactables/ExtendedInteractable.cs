/*
 * Base interactable that gates interaction on an enabled flag plus a filter list, and raises
 * events for interaction, hover and enabled-state changes. OnInteract checks IsInteractionEnabled
 * before HandleInteraction, which calls the OnInteracted hook and then the Interacted event;
 * subclasses can override the check or either step. Hover start and end set HoverActive, toggle
 * the material effect, call a hook, then raise their event. When no material effect is assigned,
 * one is looked up on the same object in Awake; it also drives quest-item marking.
 */
using System.Collections.Generic;
using Dalmelix.Quests;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// Interactable with a title, an inspector filter list, hover state and a material effect;
    /// interaction runs OnInteract → IsInteractionEnabled → HandleInteraction → OnInteracted.
    /// </summary>
    public class ExtendedInteractable : Interactable, IInteractable, IHoverable, IQuestItem
    {
        [SerializeField] protected bool m_InteractionEnabled = true;
        [SerializeField] private bool m_IsHoverable = true;
        [SerializeField] private float m_HoldDuration;

        [SerializeField] private LocalizedString m_Title;
        [SerializeField] private Sprite m_Icon;

        [SerializeField] protected InteractionData m_InteractionData;
        [SerializeField] protected IInteractableEffect m_MaterialEffect;
        [SerializeField] private InteractableFilter m_Filter = new();

        public override bool InteractionEnabled
        {
            get => m_InteractionEnabled;
            set
            {
                // Equal values return early, so listeners only hear real changes.
                if (m_InteractionEnabled == value)
                    return;

                m_InteractionEnabled = value;
                InteractionEnabledChanged?.Invoke();
                // Hoverability depends on InteractionEnabled, so hover listeners are told as well.
                HoverableStateChanged?.Invoke();
            }
        }

        /// <summary>
        /// Disabling interaction also stops the object from being hovered.
        /// </summary>
        public virtual bool IsHoverable => m_IsHoverable && InteractionEnabled;
        /// <summary>
        /// A missing or empty localized title yields an empty string without a lookup.
        /// </summary>
        public virtual string Title => m_Title == null || m_Title.IsEmpty ? string.Empty : m_Title.GetLocalizedString();
        public Sprite Icon => m_Icon;
        public float HoldDuration => m_HoldDuration;
        public bool HoverActive { get; protected set; }

        public override event UnityAction<ICharacter> Interacted;
        public event UnityAction InteractionEnabledChanged;
        public event UnityAction<ICharacter> HoverStarted;
        public event UnityAction<ICharacter> HoverEnded;
        public event UnityAction HoverableStateChanged;

        protected virtual void Awake()
        {
            // Subclasses that override Awake must call the base, or this fallback lookup is
            // skipped.
            if (m_MaterialEffect == null)
                m_MaterialEffect = GetComponent<IInteractableEffect>();
        }

        public virtual IEnumerable<InteractionData> GetInteractions()
        {
            // The check uses the local player rather than the character that will interact. At
            // most one entry is yielded.
            if (m_InteractionData != null && IsInteractionEnabled(PolymindGames.Player.LocalPlayer))
                yield return m_InteractionData;
        }

        public void AddFilter(IInteractableFilter filter) => m_Filter.Add(filter);
        public void RemoveFilter(IInteractableFilter filter) => m_Filter.Remove(filter);

        public virtual bool IsInteractionEnabled(ICharacter character)
        {
            // Because && short-circuits, the filters run only while interaction is enabled.
            return InteractionEnabled && m_Filter.IsValid(this, character);
        }

        public virtual void OnInteract(ICharacter character)
        {
            // Calling HandleInteraction directly skips this check.
            if (!IsInteractionEnabled(character))
                return;

            HandleInteraction(character);
        }

        public virtual void HandleInteraction(ICharacter character)
        {
            // The hook runs before the event, so listeners see what the subclass has already done.
            OnInteracted(character);
            Interacted?.Invoke(character);
        }

        protected virtual void OnInteracted(ICharacter character) { }

        public virtual void OnHoverStart(ICharacter character)
        {
            HoverActive = true;
            if (m_MaterialEffect != null)
                m_MaterialEffect.EnableEffect();

            HandleHoverStart(character);
            HoverStarted?.Invoke(character);
        }

        public virtual void OnHoverEnd(ICharacter character)
        {
            HoverActive = false;
            if (m_MaterialEffect != null)
                m_MaterialEffect.DisableEffect();

            HandleHoverEnd(character);
            HoverEnded?.Invoke(character);
        }

        protected virtual void HandleHoverStart(ICharacter character) { }
        protected virtual void HandleHoverEnd(ICharacter character) { }

        /// <summary>
        /// Lets code outside the setter, such as a subclass whose conditions changed, prompt hover
        /// listeners to query again.
        /// </summary>
        public void RequestHoverStateUpdate() => HoverableStateChanged?.Invoke();

        public virtual void MarkAsQuestItem(bool state)
        {
            if (m_MaterialEffect != null)
                m_MaterialEffect.MarkQuestItem(state);
        }
    }
}
