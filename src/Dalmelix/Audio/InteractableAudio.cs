/*
 * Plays a sound whenever an Interactable is interacted with. If no interactable is assigned,
 * OnEnable looks for one on the same GameObject. Both enable and disable do nothing when none is
 * found.
 */
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Audio
{
    public class InteractableAudio : MonoBehaviour
    {
        [SerializeField] private Interactable _interactable;

        [Space]
        [SerializeField] private MELRALIX.Audio.AudioReference _interactAudio;

        private void OnEnable()
        {
            if (!_interactable)
            {
                _interactable = GetComponent<Interactable>();
            }

            if (!_interactable)
            {
                return;
            }

            _interactable.Interacted += OnInteracted;
        }

        private void OnDisable()
        {
            if (!_interactable)
            {
                return;
            }

            _interactable.Interacted -= OnInteracted;
        }

        private void OnInteracted(ICharacter character)
        {
            // The character argument is not used. The sound always plays at this object's
            // position.
            _interactAudio?.Play(transform.position, false);
        }

        private void Reset()
        {
            _interactable = GetComponent<Interactable>();
        }
    }
}
