/*
 * Models a world object that a listed tool works on by holding use. Each Use call advances
 * _progress by the tool's InteractionMultiplier times frame time divided by _useDuration. On the
 * first call it marks the object used and raises onInteracted. When progress reaches 1 and
 * OnProgressCompleted agrees, it turns interaction off, clears the hover effect and raises
 * onInteracted again. CanBeUsed drives both the tool's target search and the hover effect, so a
 * disabled object is no longer picked.
 */
using System.Collections.Generic;
using PolymindGames.InputSystem.Behaviours;
using PolymindGames.InventorySystem;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// A world object worked on with a listed tool: the first use marks it used, and after
    /// holding the use for its duration it is depleted and takes no more interaction.
    /// </summary>
    public class SimpleToolInteractable : MonoBehaviour, IToolInteractable
    {
        [SerializeField] private bool _interactionEnabled = true;
        /// <summary>
        /// An empty list accepts any tool. Otherwise the tool needs an IItemIdentifier that matches
        /// one entry.
        /// </summary>
        [SerializeField] private List<DataIdReference<ItemDefinition>> _validTools = new();
        [SerializeField] private float _useDuration = 1f;

        [SerializeField] protected IInteractableEffect m_Effect;

        public UnityEvent onInteracted = new();

        private float _progress;

        public bool InteractionEnabled
        {
            get => _interactionEnabled;
            set => _interactionEnabled = value;
        }

        public bool WasUsed { get; set; }
        /// <summary>
        /// True only after at least one use and once interaction has been turned off.
        /// </summary>
        public bool IsDepleted => WasUsed && !_interactionEnabled;
        public float Progress => _progress;

        public virtual bool CanBeUsed(WorkshopTool tool)
        {
            if (!_interactionEnabled || tool == null)
                return false;

            if (_validTools.Count == 0)
                return true;

            return tool.TryGetComponent(out IItemIdentifier identifier) && _validTools.Exists(x => identifier.Has(x));
        }

        public bool Use(WorkshopTool tool, UseAction useAction)
        {
            if (!CanBeUsed(tool))
                return false;

            bool firstUse = !WasUsed;
            WasUsed = true;

            float multiplier = tool is InteractableWorkshopTool interactable ? interactable.InteractionMultiplier : 1f;
            // With a duration of 2 s and a multiplier of 1, each second adds 0.5, so progress
            // fills after 2 s of holding. Max stops a zero duration from dividing by zero.
            _progress = Mathf.MoveTowards(_progress, 1f, multiplier * Time.deltaTime / Mathf.Max(0.0001f, _useDuration));

            // If OnProgressCompleted returns false, progress stays at 1 and completion is tried
            // again on the next Use. A subclass can call ResetProgress to start over.
            if (_progress >= 1f && OnProgressCompleted())
            {
                _interactionEnabled = false;
                OnHoverExit(tool);
                // onInteracted fires at most twice per object: on the first use and on completion.
                // If completion happens on the very first call, only this one fires.
                onInteracted?.Invoke();
            }
            else if (firstUse)
            {
                onInteracted?.Invoke();
            }

            return true;
        }

        public void OnHoverEnter(WorkshopTool tool)
        {
            // The effect turns on only for a tool that may use the object.
            if (m_Effect != null && CanBeUsed(tool))
                m_Effect.EnableEffect();
        }

        public void OnHoverExit(WorkshopTool tool)
        {
            if (m_Effect != null)
                m_Effect.DisableEffect();
        }

        /// <summary>
        /// Called when a full use has been held; true depletes the object.
        /// </summary>
        protected virtual bool OnProgressCompleted() => true;

        protected void ResetProgress() => _progress = 0f;
    }
}
