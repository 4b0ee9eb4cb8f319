/*
 * Plays a voice clip from a list when Slur is called while the module is active and off cooldown.
 * Each play is counted in the gameplay data manager and raises a bus event.
 */
using MELRALIX.ScenesManagment;
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Player
{
    public class SlursModule : CharacterBehaviour, ISlursModule
    {
        [SerializeField]
        private AudioClipsList _slurs;

        [SerializeField]
        private AudioSource _audioSource;

        /// <summary>
        /// Sets at least 0.25 seconds between plays; the cooldown is consumed only when a clip
        /// actually plays.
        /// </summary>
        private readonly Cooldown _slurCooldown = new(0.25f);
        private Managers.IGameplayDataManager _dataManager;
        private Managers.IEventBus _eventBus;

        [field: SerializeField]
        public bool IsActive { get; set; } = false;

        public int SlursUsed
        {
            // Stored under the key slurs_used, which defaults to 0 before any play.
            get => _dataManager.GetValue("slurs_used", 0);
            set => _dataManager.SetValue("slurs_used", value);
        }

        protected override void OnBehaviourEnabled()
        {
            base.OnBehaviourEnabled();
            Managers.GameplayManager.GetManager(out _dataManager);
            Managers.GameplayManager.GetManager(out _eventBus);
        }

        public void Slur()
        {
            if (IsActive == false) return;
            if (_slurCooldown.IsReady == false) return;

            StartCoroutine(PlayClipEnumerator(GetNextSlur()));
        }

        private AudioClip GetNextSlur()
        {
            // Until a line has played, the first clip in the list is used if it is set; after that
            // the clip is picked at random.
            if (SlursUsed == 0 && _slurs.Clips[0] != null) return _slurs.Clips[0];

            return _slurs.Clips.GetRandom();
        }

        private System.Collections.IEnumerator PlayClipEnumerator(AudioClip slur)
        {
            // A missing clip ends here without using the cooldown or adding to the count.
            if (slur == null) yield break;

            _slurCooldown.Consume();
            SlursUsed++;
            _audioSource.PlayOneShot(slur);
            _eventBus?.Rise(new Managers.SlurPlayedEvent(slur));

            // The coroutine then waits out the clip, but Slur checks only the cooldown, so a new
            // clip can start 0.25 seconds later over this one.
            yield return new WaitForSeconds(0.1f);

            while (_audioSource.isPlaying)
                yield return null;
        }
    }
}
