/*
 * Adds one-shot dig and throw sounds to a holdable shovel, on top of the pickup, drop and
 * collision sounds from HoldableAudio. Each plays at the shovel's position only when its toggle is
 * enabled. Subscriptions are added after base.OnEnable and removed after base.OnDisable.
 */
using Dalmelix.Interactables;
using MELRALIX.Audio;
using UnityEngine;

namespace Dalmelix.Audio
{
    public class ShovelToolAudio : HoldableAudio
    {
        [SerializeField] private ToggableAudioReference m_DigAudio;
        [SerializeField] private ToggableAudioReference m_ThrowAudio;

        private ShovelTool Tool => Holdable as ShovelTool;

        protected override void OnEnable()
        {
            base.OnEnable();

            Tool.OnDig += OnDig;
            Tool.OnThrow += OnThrow;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            Tool.OnDig -= OnDig;
            Tool.OnThrow -= OnThrow;
        }

        private void OnDig()
        {
            if (m_DigAudio.Enabled)
            {
                m_DigAudio.Value.Play(Tool.transform.position, false);
            }
        }

        private void OnThrow()
        {
            if (m_ThrowAudio.Enabled)
            {
                m_ThrowAudio.Value.Play(Tool.transform.position, false);
            }
        }
    }
}
