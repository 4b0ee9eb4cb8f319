/*
 * Plays background music on one AudioSource. It uses audio files found in the streaming-assets
 * Radio folder, or, when there are none, a shuffled AudioClipsList. Play starts a looping
 * coroutine that loads or picks the next clip, waits for it to end, then moves on, and Stop ends
 * that loop. Pause and gameplay events add and remove keys on a string-keyed locker that pauses
 * and resumes the source, while dialogues and quest jingles lower the volume through one shared
 * multiplier. Without streamed files and before SetPlaylist, HasAudio is false and Play does
 * nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalmelix.Managers;
using Dalmelix.Quests.Speeches;
using Dalmelix.UI;
using MELRALIX;
using MELRALIX.Audio;
using MELRALIX.ScenesManagment;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace Dalmelix.Interactables
{
    public class MusicPlayerBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Factor applied to Volume while a dialogue or jingle is active; with Volume 0.8 and the
        /// default 0.25 the source plays at 0.2.
        /// </summary>
        [SerializeField] private float _loweringVolumeMultiplier = 0.25f;
        [SerializeField] private AudioSource _audioSource;
        
        private float _volume;
        /// <summary>
        /// Counter incremented before each pick, then reduced modulo the streamed file count or
        /// mapped through _order; both sources share it and only SetPlaylist resets it.
        /// </summary>
        private int _clipIndex;
        private List<int> _order;

        private bool _isJinglePlaying;
        private bool _isDialoguePlaying;
        
        
        public static string STREAMING_PATH => Path.Combine(Application.streamingAssetsPath, "Radio");
        private static readonly string[] FILES_EXTENSIONS = new[] { "mp3", "wav", "ogg" };
        
        private AudioClipsList _playlist;

        private AudioClip _streamedAudioClip;
        private List<string> _streamingAudioFiles;
        
        private IEventBus _eventsBus;
        private IDialoguesManager _dialoguesManager;
        private StringLocker _playerLocker;
        
        public bool IsPlaying { get; private set; }

        /// <summary>
        /// True only when the scan in Awake found at least one matching file, and then streamed
        /// files take priority over the playlist.
        /// </summary>
        public bool HasStreamingAudio => _streamingAudioFiles is { Count: > 0 };
        public bool HasAudio => HasStreamingAudio || _playlist != null && _playlist.Clips is { Count: > 0 };

        public float Volume
        {
            get => _volume;
            set
            {
                // Out-of-range input is clamped, so 1.3 is stored as 1 and -0.2 as 0.
                _volume = Mathf.Clamp01(value);
                UpdateVolume();
            }
        }
        
        private void Awake()
        {
            // The folder is scanned once per component, so files added later are not picked up.
            _streamingAudioFiles = GetStreamingAudioFiles();
            // The locker is given AudioLocked and AudioUnlocked as its callbacks, and the pause
            // and gameplay handlers below add and remove keys on it.
            _playerLocker = new StringLocker(AudioLocked, AudioUnlocked);
        }

        private void OnEnable()
        {
            GameplayManager.GetManager(out _dialoguesManager);
            GameplayManager.GetManager(out _eventsBus);

            QuestCompletedUI.JinglePlayed += OnJinglePlayed;
            _dialoguesManager.OnDialogueStarted += OnDialogueStarted;
            _dialoguesManager.OnDialogueCompleted += OnDialogueCompleted;
            
            _eventsBus.Register<PauseChangedEvent>(OnPauseChanged);
            _eventsBus.Register<GameplayEventTriggeredEvent>(OnGameplayEvent);
        }

        private void OnDisable()
        {
            QuestCompletedUI.JinglePlayed -= OnJinglePlayed;
            if (_dialoguesManager != null)
            {
                _dialoguesManager.OnDialogueStarted -= OnDialogueStarted;
                _dialoguesManager.OnDialogueCompleted -= OnDialogueCompleted;
            }
            
            // One call ends both the radio loop and any jingle wait, because both run as
            // coroutines on this component.
            StopAllCoroutines();
            if (_audioSource != null && _audioSource.isPlaying) _audioSource.Stop();
            
            if (_eventsBus != null)
            {
                _eventsBus.Unregister<PauseChangedEvent>(OnPauseChanged);
                _eventsBus.Unregister<GameplayEventTriggeredEvent>(OnGameplayEvent);
            }
        }

        public void Play()
        {
            if (!HasAudio) return;
            
            StartCoroutine(RadioEnumerator());
        }

        public void Stop()
        {
            if (!IsPlaying) return;
            IsPlaying = false;
            
            StopAllCoroutines();
            _audioSource.Stop();
        }

        public void SetPlaylist(AudioClipsList playlist)
        {
            _playlist = playlist;
            // The order holds 0..Count-1; for example, Count 4 gives a shuffle of 0,1,2,3, and
            // resetting the counter restarts the walk through the new order.
            _order = Enumerable.Range(0, playlist.Clips.Count).ToList();
            _order.Shuffle();
            _clipIndex = 0;
        }
        
        private void OnPauseChanged(PauseChangedEvent ctx)
        {
            // Pause uses the fixed key "Pause" while gameplay events use their own key, so several
            // reasons can hold the lock at once.
            if (ctx.Paused) _playerLocker.AddLocker("Pause");
            else _playerLocker.RemoveLocker("Pause");
        }
        
        private void OnGameplayEvent(GameplayEventTriggeredEvent ctx)
        {
            if (ctx.Started) _playerLocker.AddLocker(ctx.GameplayEvent);
            else if (ctx.Finished) _playerLocker.RemoveLocker(ctx.GameplayEvent);
        }

        private void AudioLocked()
        {
            // When nothing is playing the lock only records state; PlayMusicEnumerator checks
            // IsLocked when the next clip starts.
            if (IsPlaying) _audioSource.Pause();
        }

        private void AudioUnlocked()
        {
            if (IsPlaying) _audioSource.UnPause();
        }

        private IEnumerator RadioEnumerator()
        {
            if (!HasAudio) yield break;
            IsPlaying = true;

            AudioClip audioClip = null;

            while (true)
            {
                if (HasStreamingAudio)
                {
                    // The previous streamed clip is destroyed before the next load, so at most one
                    // loaded clip is kept.
                    if (_streamedAudioClip) Destroy(_streamedAudioClip);
                    
                    // Because the counter is incremented first, with 3 files and a counter of 0
                    // the plays go file 1, then 2, then 0.
                    string currentFile = _streamingAudioFiles[++_clipIndex % _streamingAudioFiles.Count];
                    yield return LoadAudioClipEnumerator(currentFile);

                    if (_streamedAudioClip) audioClip = _streamedAudioClip;
                }
                else
                {
                    // The incremented counter selects a position in the shuffled order, and the
                    // entry at that position selects the clip.
                    int index = _order.GetLooped(++_clipIndex);
                    audioClip = _playlist.Clips.GetLooped(index);
                }

                // Playback is skipped when no clip was obtained; the short wait below still runs
                // before the next attempt.
                if (audioClip != null)
                {
                    yield return PlayMusicEnumerator(audioClip);
                }
                
                yield return new WaitForSeconds(0.25f);
            }
        }

        private IEnumerator PlayMusicEnumerator(AudioClip audio)
        {
            _audioSource.clip = audio;
            _audioSource.Play();

            // A track that starts during a pause or gameplay event begins paused and stays silent
            // until unlock.
            if (_playerLocker.IsLocked) _audioSource.Pause();

            var awaitEnumerator = new WaitForSeconds(0.1f);
            yield return awaitEnumerator;
            // Polls every 0.1 s and ends only once the source has stopped and no lock is held, so
            // a paused track holds the loop.
            while (_audioSource.isPlaying || _playerLocker.IsLocked)
            {
                yield return awaitEnumerator;
            }
        }
        
        private void UpdateVolume()
        {
            float multiplier = _isDialoguePlaying || _isJinglePlaying ? _loweringVolumeMultiplier : 1f;
            _audioSource.volume = Volume * multiplier;
        }
        
        #region MutingForDialogue
        
        private void OnDialogueStarted(DialogueSO dialogue)
        {
            _isDialoguePlaying = true;
            UpdateVolume();
        }
        
        private void OnDialogueCompleted(DialogueSO dialogue)
        {
            _isDialoguePlaying = false;
            UpdateVolume();
        }
        
        #endregion
        
        #region MutingForJingles

        private void OnJinglePlayed(AudioPlayer player)
        {
            // Each jingle gets its own wait coroutine, and the flag clears when that player stops.
            StartCoroutine(WaitForJinglePlaying(player));
        }

        private IEnumerator WaitForJinglePlaying(AudioPlayer player)
        {
            _isJinglePlaying = true;
            UpdateVolume();
            
            yield return new WaitWhile(() => player.IsPlaying);

            _isJinglePlaying = false;
            UpdateVolume();
        }

        #endregion

        #region Streaming
        
        private List<string> GetStreamingAudioFiles()
        {
            var files = new List<string>();
            if (!Directory.Exists(STREAMING_PATH))
                return files;

            // Only the top level of the folder is scanned. A file is kept when its name ends with
            // a listed extension, matched case-sensitively, so "song.MP3" is skipped.
            string[] allFiles = Directory.GetFiles(STREAMING_PATH, "*.*", SearchOption.TopDirectoryOnly);
            
            foreach (string file in allFiles)
            {
                foreach (string extension in FILES_EXTENSIONS)
                {
                    if (file.EndsWith(extension))
                    {
                        files.Add(file);
                        break;
                    }
                }
            }
            
            return files;
        }

        private IEnumerator LoadAudioClipEnumerator(string fileUrl)
        {
            // The absolute path is prefixed to form a file URL that UnityWebRequest can load.
            string url = "file://" + fileUrl;
            using var request = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.UNKNOWN);
            
            yield return request.SendWebRequest();
            
            // On failure the field is left unchanged.
            if (request.result == UnityWebRequest.Result.Success)
            {
                _streamedAudioClip = DownloadHandlerAudioClip.GetContent(request);
            }
        }
        
        #endregion
    }
}
