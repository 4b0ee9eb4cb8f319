/*
 * Adds a refill sound to a holdable refill container. It plays at the container's position
 * whenever the container reports refilling a tool, and the refilled tool argument is not used.
 */
using Dalmelix.Interactables;
using UnityEngine;

namespace Dalmelix.Audio
{
    public class RefillToolAudio : HoldableAudio
    {
        [SerializeField] private ToggableAudioReference m_RefillAudio;

        /// <summary>
        /// Null when the holdable is not a RefillToolContainer, and OnEnable dereferences it.
        /// </summary>
        private RefillToolContainer Tool => Holdable as RefillToolContainer;

        protected override void OnEnable()
        {
            base.OnEnable();

            Tool.ToolRefilled += OnToolRefilled;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            Tool.ToolRefilled -= OnToolRefilled;
        }

        public void OnToolRefilled(IRefillableTool tool)
        {
            if (!m_RefillAudio.Enabled)
            {
                return;
            }

            m_RefillAudio.Value.Play(Tool.transform.position, false);
        }
    }
}
