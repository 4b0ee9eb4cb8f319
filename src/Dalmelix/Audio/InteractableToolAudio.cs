/*
 * Adds a use sound to a holdable workshop tool. The sound plays at the position of the tool
 * interactable it was used on, not at the tool being held. The base class still handles the
 * pickup, drop and collision sounds.
 */
using Dalmelix.Interactables;
using UnityEngine;

namespace Dalmelix.Audio
{
    public class InteractableToolAudio : HoldableAudio
    {
        [SerializeField] private ToggableAudioReference m_UseAudio;

        private InteractableWorkshopTool Tool => Holdable as InteractableWorkshopTool;
        protected override void OnEnable()
        {
            base.OnEnable();

            Tool.Used += OnToolUsed;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            Tool.Used -= OnToolUsed;
        }

        private void OnToolUsed(IToolInteractable tool)
        {
            if (!m_UseAudio.Enabled)
            {
                return;
            }

            m_UseAudio.Value.Play(tool.transform.position, false);
        }
    }
}
