/*
 * Adds a looping flow sound to a hose tool, on top of the pickup, drop and collision sounds
 * inherited from HoldableAudio. On enable, the handler is called with the current flowing state,
 * so a hose that is already flowing starts its loop. On disable, it is called with false, which
 * stops any running loop.
 */
using MELRALIX.Audio;
using UnityEngine;

namespace Dalmelix.Audio
{
    public class FluidHoseAudio : HoldableAudio
    {
        [SerializeField] private AudioReference _flowingAudio;
        private AudioPlayer _flowingPlayer;

        /// <summary>
        /// Null if the holdable is not a FluidsHoseTool. OnEnable and OnDisable dereference it, so
        /// they would throw for any other holdable.
        /// </summary>
        public Interactables.FluidsHoseTool FluidHose => Holdable as Interactables.FluidsHoseTool;

        protected override void OnEnable()
        {
            base.OnEnable();

            FluidHose.FlowingStateChanged += OnFlowingStateChanged;
            OnFlowingStateChanged(FluidHose.IsFlowing);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            FluidHose.FlowingStateChanged -= OnFlowingStateChanged;
            OnFlowingStateChanged(false);
        }

        private void OnFlowingStateChanged(bool isFlowing)
        {
            if (isFlowing && _flowingPlayer == null)
            {
                // Plays at the hose's outflow point, or at this object when that point is not set.
                _flowingPlayer = _flowingAudio.Play(FluidHose.FlowingOutPoint?.position ?? transform.position, true);
            }
            else if (isFlowing == false && _flowingPlayer != null)
            {
                _flowingPlayer.Stop();
                _flowingPlayer = null;
            }
        }
    }
}
