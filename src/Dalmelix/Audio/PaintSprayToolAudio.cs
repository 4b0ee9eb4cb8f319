/*
 * Extends the workshop tool sounds with a one-shot shaking sound for a paint spray tool.
 * PaintSprayTool is the base WorkshopTool cast down, so it is null on any other tool. The
 * subscriptions in OnEnable and OnDisable therefore need a PaintSprayTool component.
 */
using Dalmelix.Interactables;
using UnityEngine;

namespace Dalmelix.Audio
{
    public class PaintSprayToolAudio : WorkshopToolAudio
    {
        [SerializeField] private ToggableAudioReference m_ShakingAudio;

        public PaintSprayTool PaintSprayTool => WorkshopTool as PaintSprayTool;

        protected override void OnEnable()
        {
            base.OnEnable();

            PaintSprayTool.Shaking += OnShaking;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            PaintSprayTool.Shaking -= OnShaking;
        }

        private void OnShaking()
        {
            if (!m_ShakingAudio.Enabled)
            {
                return;
            }

            m_ShakingAudio.Value.Play(transform.position, false);
        }
    }
}
