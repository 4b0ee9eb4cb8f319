/*
 * Adds a collect sound to the shared holdable audio: it listens to the held ContainerTool's
 * Collected event while enabled and plays m_CollectAudio at this position when the toggle is on.
 */
using UnityEngine;
using MELRALIX.Audio;
using Dalmelix.Interactables;

namespace Dalmelix.Audio
{
    public class ContainerToolAudio : HoldableAudio
    {
        [Space]
        [SerializeField] private ToggableAudioReference m_CollectAudio;

        public ContainerTool Tool => Holdable as ContainerTool;
        
        protected override void OnEnable()
        {
            base.OnEnable();
            
            Tool.Collected.AddListener(OnCollected);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            
            Tool.Collected.RemoveListener(OnCollected);
        }
        
        private void OnCollected(Collectable collectable)
        {
            // Nothing plays while the toggle is off, even though the reference stays assigned.
            if (m_CollectAudio.Enabled)
            {
                m_CollectAudio.Value.Play(transform.position);
            }
        }
    }
}
