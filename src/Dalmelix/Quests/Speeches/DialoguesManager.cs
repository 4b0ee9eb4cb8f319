/*
 * Plays dialogues one at a time and queues further requests until the running one ends. Show
 * starts ShowDialogueEnumerator, which marks the dialogue as running, enables the skip input,
 * starts NPC gesticulation and then runs PlaySpeech for each speech in order, waiting for
 * _isSpeaking to clear or for a skip. PlaySpeech shows subtitles, plays the audio at the speaking
 * NPC or unpositioned, and waits out the audio plus an after-speech delay. When all speeches are
 * done, listeners are told and the next queued dialogue begins after half a second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dalmelix.Gameplay.NPC;
using Dalmelix.Jobs;
using Dalmelix.Managers;
using Dalmelix.UI.Speeches;
using MELRALIX;
using MELRALIX.Audio;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.Procedural.WorldGeneration;
using ScriptableObjectArchitecture;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Events;

namespace Dalmelix.Quests.Speeches
{
    public class DialoguesManager : MonoBehaviour, IDialoguesManager, IGameplayManager, IBehaviour
    {
        [SerializeField] private InputActionReference _skipInput;
        [SerializeField] private Vector2Variable _afterSpeechDelay;

        /// <summary>
        /// Current dialogue, used by the duplicate check in Show.
        /// </summary>
        private DialogueSO _dialogue;
        private bool _isSpeaking;
        private bool _skipPressed;
        /// <summary>
        /// Shared between the coroutines: PlaySpeech sets it to the speaking NPC and clears it when
        /// done, and the skip path stops that NPC's talking.
        /// </summary>
        private INpcDialoguesBehaviour _dialoguesBehaviour;
        private AudioPlayer _speechAudioPlayer;
        private Coroutine _speakingCoroutine;
        /// <summary>
        /// First-in first-out list of dialogues requested while another was running; each is added
        /// only once.
        /// </summary>
        private readonly List<DialogueSO> _dialoguesQueue = new();

        public bool IsDialogueRunning { get; private set; }
        public InputActionReference SkipInput => _skipInput;

        public event UnityAction<DialogueSO> OnDialogueStarted;
        public event UnityAction<DialogueSO> OnDialogueCompleted;
        public event UnityAction<Speech> SpeechStarted;
        public event UnityAction<Speech> SpeechCompleted;

        public void Setup()
        {
        }

        public void Show(DialogueSO dialogue)
        {
            if(!dialogue)
            {
                Debug.LogError("The dialogue is NULL, FIX IT ASAP!");
                return;
            }

            if(IsDialogueRunning)
            {
                // Duplicates are dropped: with A running and B queued, Show(B) or Show(A) changes
                // nothing.
                if(!_dialoguesQueue.Contains(dialogue) && _dialogue != dialogue)
                {
                    _dialoguesQueue.Add(dialogue);
                }

                return;
            }

            _dialogue = dialogue;
            StartCoroutine(ShowDialogueEnumerator(_dialogue));
        }

        private IEnumerator ShowDialogueEnumerator(DialogueSO dialogue, float delay = 0f)
        {
            IsDialogueRunning = true;
            OnDialogueStarted?.Invoke(dialogue);
            // A save-manager locker is held from the start of each dialogue and released when it
            // completes.
            Game.Instance.SaveManager.AddLocker(this);

            _skipInput.Enable();
            _skipInput.RegisterPerformed(OnSkipPressed);

            if (!Mathf.Approximately(delay, 0f))
            {
                yield return new WaitForSeconds(delay);
            }

            // First pass collects the distinct NPC dialogue behaviours of every non-cellphone,
            // non-player author so they gesticulate for the whole dialogue.
            HashSet<INpcDialoguesBehaviour> npcFromDialogue = new HashSet<INpcDialoguesBehaviour>();
            foreach (Speech speech in dialogue.Speeches)
            {
                if (speech == null)
                {
                    Debug.LogError($"The speech is NULL in {dialogue.name}!");
                    continue;
                }

                if (!speech.IsCellphoneSpeech && speech.Author != null && !speech.Author.IsLocalPlayer)
                {
                    if (GameplayManager.TryGetManager<INpcManager>(out INpcManager npcManager)
                        && npcManager.TryFindNpc(speech.Author, out NpcPlayer npcPlayer)
                        && npcPlayer.TryGetBehaviour(out _dialoguesBehaviour))
                    {
                        npcFromDialogue.Add(_dialoguesBehaviour);
                    }
                }
            }

            foreach (var dialogueBehaviour in npcFromDialogue)
            {
                dialogueBehaviour.ToggleGesticulation(true);
            }

            WaitForSeconds betweenWait = new WaitForSeconds(.25f);
            foreach (var speech in dialogue.Speeches)
            {
                if (speech == null)
                {
                    continue;
                }

                _skipPressed = false;
                _speakingCoroutine = StartCoroutine(PlaySpeech(speech));

                // Each speech gets at least this quarter second before skip is checked; a skip
                // pressed during it still counts because _skipPressed stays set.
                yield return new WaitForSeconds(.25f);
                while (_isSpeaking)
                {
                    // Skipping stops PlaySpeech mid-way, so its own cleanup and SpeechCompleted do
                    // not run; the panel, audio and NPC talking are cleaned up here instead.
                    if(_skipPressed)
                    {
                        DialoguePanelUI.Hide();
                        this.TryStopCoroutine(ref _speakingCoroutine);

                        _speechAudioPlayer?.FadeOut(.2f);
                        _speechAudioPlayer = null;

                        _dialoguesBehaviour?.ToggleTalking(false);
                        _dialoguesBehaviour = null;

                        break;
                    }

                    yield return null;
                }

                // Another quarter second separates consecutive speeches, skipped or not.
                yield return betweenWait;
            }

            foreach (var dialogueBehaviour in npcFromDialogue)
            {
                dialogueBehaviour.ToggleGesticulation(false);
            }

            _skipInput.TryDisable();
            _skipInput.UnregisterPerfomed(OnSkipPressed);

            IsDialogueRunning = false;
            OnDialogueCompleted?.Invoke(dialogue);
            Game.Instance.SaveManager.RemoveLocker(this);
            Debug.Log($"Dialogue {dialogue.name} completed!");

            // Queued dialogues run in request order; the next starts with a 0.5 s delay, again
            // taking the locker and raising OnDialogueStarted.
            if (_dialoguesQueue.Count > 0)
            {
                DialogueSO futureDialogue = _dialoguesQueue[0];
                _dialoguesQueue.RemoveAt(0);
                _dialogue = futureDialogue;

                StartCoroutine(ShowDialogueEnumerator(futureDialogue, 0.5f));
            }
        }

        private IEnumerator PlaySpeech(Speech speech)
        {
            SpeechStarted?.Invoke(speech);
            _isSpeaking = true;

            // Subtitles appear only when the player's gameplay settings enable them; audio plays
            // either way.
            if(Game.Instance.Preferences.PlayerData.Settings.Gameplay.Subtitles)
            {
                DialoguePanelUI.Show(speech);
            }

            if(speech.IsCellphoneSpeech || speech.Author == null || speech.Author.IsLocalPlayer)
            {
                _speechAudioPlayer = speech.Audio.Play(false);
            }
            else
            {
                if (GameplayManager.TryGetManager<INpcManager>(out INpcManager npcManager)
                    && npcManager.TryFindNpc(speech.Author, out NpcPlayer npcPlayer)
                    && npcPlayer.TryGetBehaviour(out _dialoguesBehaviour))
                {
                    _dialoguesBehaviour.ToggleTalking(true);
                    // The NPC enters its talking state 0.15 s before its voice plays at
                    // TalkingPosition.
                    yield return new WaitForSeconds(0.15f);
                    _speechAudioPlayer = speech.Audio.Play(_dialoguesBehaviour.TalkingPosition, false);
                }
                else
                {
                    _speechAudioPlayer = speech.Audio.Play(false);
                }
            }

            // Without an audio player the speech is held for a fixed second instead.
            if (_speechAudioPlayer)
            {
                while (_speechAudioPlayer.IsPlaying)
                {
                    // While timeScale is zero the voice is paused and resumed afterwards, keeping
                    // audio in step with the scaled WaitForSeconds delays.
                    if (Mathf.Approximately(Time.timeScale, 0f))
                    {
                        _speechAudioPlayer.Pause();

                        while (Mathf.Approximately(Time.timeScale, 0f))
                        {
                            yield return null;
                        }

                        _speechAudioPlayer.UnPause();
                    }

                    yield return null;
                }
            }
            else
            {
                yield return new WaitForSeconds(1f);
            }

            _dialoguesBehaviour?.ToggleTalking(false);
            // The speech's own range replaces the manager's default when its override is set;
            // either way RandomInRange draws the pause before the subtitle hides.
            yield return new WaitForSeconds(speech.OverrideAfterDisplayDuration ? speech.AfterDisplayDuration : _afterSpeechDelay.Value.RandomInRange());

            DialoguePanelUI.Hide();
            _dialoguesBehaviour = null;
            _speechAudioPlayer = null;
            _isSpeaking = false;
            SpeechCompleted?.Invoke(speech);
        }

        private void OnSkipPressed(InputAction.CallbackContext ctx) => _skipPressed = true;

        GameObject IBehaviour.gameObject => this.gameObject;

        Transform IBehaviour.transform => this.transform;
    }
}
