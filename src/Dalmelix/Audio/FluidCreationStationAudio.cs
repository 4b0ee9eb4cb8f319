/*
 * Turns events from a fluid creating station into sound: a one-shot clip when creation finishes,
 * and a looping clip while the output container is being filled. Subscriptions are added in
 * OnEnable and removed in OnDisable. OnDisable also stops any filling loop that is still playing.
 * The filling loop is tracked in one player field, so a repeated filling signal reuses the running
 * loop instead of stacking copies.
 */
using Dalmelix.Interactables;
using MELRALIX.Audio;
using UnityEngine;

namespace Dalmelix.Audio
{
    public class FluidCreationStationAudio : MonoBehaviour
    {
        [SerializeField] private FluidCreatingStation _station;

        [SerializeField] private AudioReference _mixingCompletedAudio;
        [SerializeField] private AudioReference _fillingOutputContainerAudio;

        /// <summary>
        /// Null when no filling loop is running. It is set when a loop starts and cleared when
        /// filling stops.
        /// </summary>
        private AudioPlayer _fillingOutputContainerPlayer;

        private void OnEnable()
        {
            _station.CreationFinished += OnCreationCompleted;
            _station.FillingOutputContainer += OnFillingContainer;
        }

        private void OnDisable()
        {
            _station.CreationFinished -= OnCreationCompleted;
            _station.FillingOutputContainer -= OnFillingContainer;

            if (_fillingOutputContainerPlayer)
            {
                _fillingOutputContainerPlayer.Stop();
            }
        }

        private void OnCreationCompleted()
        {
            _mixingCompletedAudio.Play(transform.position, false);
        }

        private void OnFillingContainer(bool isFilling)
        {
            if (isFilling)
            {
                // A loop starts only if none is running, so a repeated true signal does not layer
                // a second looping player.
                if (_fillingOutputContainerPlayer == null)
                {
                    _fillingOutputContainerPlayer = _fillingOutputContainerAudio.Play(transform.position, true);
                }
            }
            else
            {
                if (_fillingOutputContainerPlayer)
                {
                    _fillingOutputContainerPlayer.Stop();
                }

                // Cleared in every case, so the next true signal starts a fresh loop.
                _fillingOutputContainerPlayer = null;
            }
        }

        private void Reset()
        {
            // Unity calls Reset when the component is added or reset in the editor, and it fills
            // the station from the same GameObject.
            _station = GetComponent<FluidCreatingStation>();
        }
    }
}
