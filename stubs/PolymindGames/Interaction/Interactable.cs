// Stand-in for PolymindGames' interaction types (framework): IInteractable, Interactable, InteractionData, interaction filters.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace PolymindGames
{
    public interface IInteractable : IHoverable
    {
        float HoldDuration { get; }

        event UnityAction<ICharacter> Interacted;
        event UnityAction InteractionEnabledChanged;

        bool IsInteractionEnabled(ICharacter character);
        void OnInteract(ICharacter character);
    }

    // Subclasses override InteractionEnabled and Interacted when they keep their own state.
    public class Interactable : MonoBehaviour
    {
        [SerializeField] private bool m_InteractionEnabled = true;

        public virtual bool InteractionEnabled
        {
            get => m_InteractionEnabled;
            set => m_InteractionEnabled = value;
        }

        public virtual event UnityAction<ICharacter> Interacted;
    }

    [Serializable]
    public class InteractionData
    {
        [SerializeField] private InputActionReference m_InputAction;

        public InputActionReference InputAction => m_InputAction;
    }

    public interface IInteractionFilter
    {
        bool IsValid(IHoverable hoverable);
    }

    // Lets through only hoverables whose component type (or a base type) is named in the list.
    [Serializable]
    public class InteractionsFilter : IInteractionFilter
    {
        [SerializeField] private List<string> m_AllowedTypes = new();

        public bool IsValid(IHoverable hoverable)
        {
            for (Type type = hoverable?.GetType(); type != null; type = type.BaseType)
            {
                if (m_AllowedTypes.Contains(type.Name) || m_AllowedTypes.Contains(type.FullName))
                    return true;
            }

            return false;
        }
    }
}
