using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dalmelix.Attributes;
using Dalmelix.Managers;
using MELRALIX.Audio;
using PolymindGames;
using UnityEngine;

namespace Gameplay.Audio
{
    // The central manager. Only one should exist in the scene.
    public class ZoneSoundManager : MonoBehaviour, IZoneSoundManager
    {
        [Header("Zone Configuration")]
        [SerializeField] private SoundZoneProfile _defaultZoneProfile;
        [Range(0.1f, 5.0f)] [SerializeField] private float _zoneChangeDebounceTime = 1.5f;
        [Range(0.5f, 5.0f)] [SerializeField] private float _defaultFadeDuration = 2.0f;
        
        private readonly List<AudioPlayer> _activeBackgroundPlayers = new(); 
        private readonly HashSet<SoundZone> _zonesPlayerIsIn = new();
        private readonly Dictionary<SoundZoneProfile, List<Coroutine>> _activeRandomSoundCoroutines = new();

        private Transform _playerTransform;
        private SoundZoneProfile _currentActiveZoneProfile;
        private Coroutine _activeFadeCoroutine;
        private Coroutine _debounceCoroutine;
    
        /// <summary>
        /// _defaultZoneProfile must be assigned, because it is dereferenced without a check. The
        /// default background starts at full volume with no fade.
        /// </summary>
        public void Setup()
        {
            _currentActiveZoneProfile = _defaultZoneProfile;
            
            if (_currentActiveZoneProfile.BackgroundSound.IsValid)
            {
                var audioPlayer = _currentActiveZoneProfile.BackgroundSound.Play(loop: true, volume: 1f);
                if (audioPlayer != null) _activeBackgroundPlayers.Add(audioPlayer);
            }
            
            StartRandomSoundsForZone(_currentActiveZoneProfile);
        }
        
        public void OnZoneEnter(SoundZone zone)
        {
            if (zone == null) return;

            // The HashSet makes repeated enter or exit calls for the same zone no-ops, so
            // re-evaluation runs only on a real change.
            if (_zonesPlayerIsIn.Add(zone)) // Add returns true if the item was added (wasn't already present)
            {
                EvaluateActiveZone();
            }
        }
        
        public void OnZoneExit(SoundZone zone)
        {
            if (zone == null) return;

            if (_zonesPlayerIsIn.Remove(zone))
            {
                EvaluateActiveZone();
            }
        }
        
        /// <summary>
        /// Every zone in the set must have a non-null zoneProfile, since Priority is read from it.
        /// </summary>
        private void EvaluateActiveZone()
        {
            SoundZoneProfile newTargetProfile = _defaultZoneProfile;
    
            if (_zonesPlayerIsIn.Any())
            {
                // Find the profile with the highest priority among all zones the player is in
                newTargetProfile = _zonesPlayerIsIn
                    .OrderByDescending(z => z.zoneProfile.Priority)
                    .Select(z => z.zoneProfile)
                    .FirstOrDefault();
            }
            
            // Restarting resets the timer, so only the last target within the window can win. With
            // 1.5s, each change waits a full 1.5s again.
            if (newTargetProfile != null && newTargetProfile != _currentActiveZoneProfile)
            {
                // A new target zone is identified, (re)start debounce
                if (_debounceCoroutine != null)
                {
                    StopCoroutine(_debounceCoroutine);
                }
                _debounceCoroutine = StartCoroutine(DebounceZoneChange(newTargetProfile));
            }
            else if (newTargetProfile == _currentActiveZoneProfile)
            {
                // Player is now in a zone that matches the current active one, or back to default.
                // Cancel any pending debounce for a *different* zone.
                if (_debounceCoroutine != null)
                {
                    // The target equals what is already playing, so a pending switch away from it
                    // is dropped.
                    StopCoroutine(_debounceCoroutine);
                    _debounceCoroutine = null;
                }
                // Note: If newTargetProfile is null (meaning no zones, and default is also null - not a typical setup),
                // then _currentActiveZoneProfile would also effectively have to be null, and no change happens.
            }
        }
        
        /// <summary>
        /// After the wait the target is recomputed from the live set. For example, stepping into a
        /// zone and back out within 1.5s switches nothing.
        /// </summary>
        private IEnumerator DebounceZoneChange(SoundZoneProfile targetProfile)
        {
            SoundZoneProfile profileAtDebounceStart = _currentActiveZoneProfile;
            // WaitForSeconds uses scaled time, so with a timeScale of 0 a pending switch never
            // completes.
            yield return new WaitForSeconds(_zoneChangeDebounceTime);

            SoundZoneProfile currentHighestPriorityProfile = _defaultZoneProfile;
            if (_zonesPlayerIsIn.Any())
            {
                currentHighestPriorityProfile = _zonesPlayerIsIn
                    .OrderByDescending(z => z.zoneProfile.Priority)
                    .Select(z => z.zoneProfile)
                    .FirstOrDefault();
            }

            // Check if the target profile is STILL the highest priority one after the debounce delay
            // AND if it's actually different from what was active when debounce started.
            if (currentHighestPriorityProfile != null && currentHighestPriorityProfile == targetProfile && currentHighestPriorityProfile != profileAtDebounceStart)
            {
                SwitchToZone(currentHighestPriorityProfile);
            }
            // If targetProfile is no longer the highest priority, or it's the same as current, do nothing.
        }
    
        private void SwitchToZone(SoundZoneProfile newZoneProfile)
        {
            if (_currentActiveZoneProfile == newZoneProfile)
                return;
        
            // Players left mid-fade stay in _activeBackgroundPlayers. The new transition fades
            // them out with every other tracked player except its own.
            if (_activeFadeCoroutine != null) StopCoroutine(_activeFadeCoroutine);
        
            // Stop random sounds for the old zone immediately.
            if (_currentActiveZoneProfile != null)
            {
                // Old random sounds stop at once rather than fading.
                StopAllRandomSoundsForZone(_currentActiveZoneProfile);
            }

            _activeFadeCoroutine = StartCoroutine(PerformZoneTransition(newZoneProfile));
            // Set at once, not when the fade ends, so zone changes during the fade are compared
            // against the new profile.
            _currentActiveZoneProfile = newZoneProfile; // Update current active zone
        }
        
        private IEnumerator PerformZoneTransition(SoundZoneProfile newZoneProfile)
        {
            // Zero or negative falls back to the default, e.g. 0 gives 2s.
            float duration = newZoneProfile.FadeDuration > 0 ? newZoneProfile.FadeDuration : _defaultFadeDuration;

            AudioPlayer newBackgroundPlayer = null; // It's just one player
            // Play the new background sound (if any)
            if (newZoneProfile.BackgroundSound.IsValid)
            {
                // Starts silent, and the loop below raises the volume each frame.
                newBackgroundPlayer = newZoneProfile.BackgroundSound.Play(loop: true, volume: 0f); // Start new sound silent
                if (newBackgroundPlayer != null)
                {
                    _activeBackgroundPlayers.Add(newBackgroundPlayer);
                }
            }
            
            // --- Start Crossfade ---
            // Fade out all existing background players that are NOT the new one.
            var playersToFadeOut = _activeBackgroundPlayers.Where(p => p != newBackgroundPlayer && p != null).ToList();
            // This snapshot is taken now, so players added by a later transition are not removed
            // by this one's cleanup.
            foreach (var player in playersToFadeOut)
            {
                if (player != null && player.IsPlaying)
                {
                    // Players that are not playing are not faded, but they are still dropped from
                    // tracking after the fade.
                    player.FadeOut(duration);
                }
            }
            
            // Simultaneously, fade in the new background sound.
            float timer = 0f;
            // Driven by Time.deltaTime, so the fade stalls while timeScale is 0.
            while (timer < duration)
            {
                timer += Time.deltaTime;
                // Clamped so the final frame's overshoot cannot exceed full volume, e.g. duration
                // 2 and timer 2.03 give 1.
                float progress = Mathf.Clamp01(timer / duration);
                
                // Fade in the new background
                if (newBackgroundPlayer != null && newBackgroundPlayer.IsPlaying)
                {
                    newBackgroundPlayer.SetVolume(progress);
                }
                else if (newBackgroundPlayer == null && _activeBackgroundPlayers.Contains(newBackgroundPlayer)) // bg_player might have stopped for other reasons or failed to create
                {
                    _activeBackgroundPlayers.Remove(newBackgroundPlayer); // Clean up if it stopped
                    newBackgroundPlayer = null; // Mark as no longer available for fade-in
                }
                
                yield return null;
            }
            
            // --- Finalize Transition ---
            // Ensure old players are marked for cleanup (they should stop themselves after fade).
            foreach (var player in playersToFadeOut) 
            {
                if (player != null)
                {
                    // The AudioPlayer.FadeOutRoutine should handle its own deactivation.
                    // We just remove it from our tracking list here.
                    _activeBackgroundPlayers.Remove(player);
                }
            }

            // Ensure the new background sound's volume is at max.
            if (newBackgroundPlayer != null)
            {
                if (newBackgroundPlayer.IsPlaying)
                    newBackgroundPlayer.SetVolume(1f);
                else // If it stopped for some reason during fade, clean up
                    _activeBackgroundPlayers.Remove(newBackgroundPlayer);
            }
            else // If there was no new background sound to play
            {
                // Force stop any lingering background players if the new zone has no sound.
                foreach (var player in _activeBackgroundPlayers.ToList()) 
                {
                    // When the new zone has no background sound, everything still tracked is
                    // stopped outright, including players from interrupted transitions.
                    if (player != null)
                    {
                        player.Stop();
                        _activeBackgroundPlayers.Remove(player);
                    }
                }
            }
            
            // --- Start New Random Sounds ---
            StartRandomSoundsForZone(newZoneProfile);
        }

        /// <summary>
        /// A null profile is ignored. An already tracked profile has its old loops stopped first,
        /// so no profile runs two sets at once.
        /// </summary>
        private void StartRandomSoundsForZone(SoundZoneProfile zoneProfile)
        {
            if (zoneProfile == null)
                return;
        
            if (!_activeRandomSoundCoroutines.ContainsKey(zoneProfile))
            {
                _activeRandomSoundCoroutines[zoneProfile] = new List<Coroutine>();
            }
            else // If key exists, stop its current coroutines before starting new ones
            {
                StopAllRandomSoundsForZone(zoneProfile);
            }
        
            foreach (var soundData in zoneProfile.RandomSounds)
            {
                // Entries with invalid audio get no loop.
                if (soundData.Audio.IsValid)
                {
                    Coroutine coroutine = StartCoroutine(PlayRandomSoundWithDelay(zoneProfile, soundData));
                    _activeRandomSoundCoroutines[zoneProfile].Add(coroutine);
                }
            }
        }
    
        /// <summary>
        /// Stops all active 3D sound coroutines for a specific zone profile.
        /// </summary>
        /// <param name="zoneProfile">The zone profile whose sounds to stop.</param>
        private void StopAllRandomSoundsForZone(SoundZoneProfile zoneProfile)
        {
            // An unknown profile is a no-op. The emptied list stays in the dictionary for reuse.
            if (_activeRandomSoundCoroutines.TryGetValue(zoneProfile, out var coroutines))
            {
                foreach (var coroutine in coroutines)
                {
                    if (coroutine != null) StopCoroutine(coroutine);
                }
                coroutines.Clear(); // Clear the list of coroutines for this zone
            }
        }
        
        /// <summary>
        /// Ends either through StopCoroutine or when the active profile no longer matches after a
        /// wait.
        /// </summary>
        private IEnumerator PlayRandomSoundWithDelay(SoundZoneProfile zoneProfile, AmbientSoundData soundData)
        {
            // Loop indefinitely as long as the sound is still considered active for the current zone.
            while (true) // Loop will be broken by StopCoroutine when zone changes
            {
                float delay = Random.Range(soundData.MinDelay, soundData.MaxDelay);
                yield return new WaitForSeconds(delay);

                // Check again if this sound should still be playing before actually playing it
                // This handles the case where zone changed shortly after this coroutine was yielded
                if (_currentActiveZoneProfile != zoneProfile) // Check if we've since switched zones
                {
                    break; // Exit loop if zone changed
                }

                var playerPos = GetPlayerPosition();
                // Vector3.zero doubles as "no player", so a player standing exactly at the origin
                // also skips a cycle. After the skip, a fresh delay is waited.
                if (playerPos == Vector3.zero)
                {
                    // Player not found, try again next cycle
                    yield return null; 
                    continue;
                }
            
                // Calculate random 3D point
                float randomDistance = Random.Range(soundData.MinDistance, soundData.MaxDistance);
                // Normalising keeps only a direction, so sounds land on a horizontal ring at
                // player height. For example, a distance of 10 places the sound 10 units away.
                Vector2 randomCircle = Random.insideUnitCircle.normalized;
                Vector3 offset = new Vector3(randomCircle.x, 0, randomCircle.y) * randomDistance;
                Vector3 spawnPosition = playerPos + offset;
            
                soundData.Audio.Play(spawnPosition, false, soundData.Volume);
            }
        }
        
        // --- HELPERS ---
        private Vector3 GetPlayerPosition()
        {
            // Unity's null check also catches a destroyed transform, so the cache refreshes after
            // the player is replaced.
            if (!_playerTransform)
            {
                // Using Polymind Games' Player class
                var localPlayer = Player.LocalPlayer;
                if (localPlayer == null)
                    return Vector3.zero;

                _playerTransform = localPlayer.transform; 
            }

            return _playerTransform.position;
        }
        
        /// <summary>
        /// Stops all managed background sounds and all active random sound coroutines.
        /// Useful for emergency stops or scene transitions.
        /// </summary>
        public void StopAllManagedSounds()
        {
            // Stop background music
            foreach (var player in _activeBackgroundPlayers)
            {
                if (player != null)
                    player.Stop(); // AudioPlayer should handle its own recycling when stopped
            }
            _activeBackgroundPlayers.Clear();

            // Stop all random sound coroutines across all tracked zones
            foreach (var zoneProfile in _activeRandomSoundCoroutines.Keys.ToList()) // ToList to safely modify during iteration if needed
            {
                StopAllRandomSoundsForZone(zoneProfile); // This stops coroutines and clears the list for that zone
            }
            // Later StartRandomSoundsForZone calls recreate the entries they need.
            _activeRandomSoundCoroutines.Clear(); // Clear the entire dictionary
        }
        
        private void OnDestroy()
        {
            if (_activeFadeCoroutine != null) StopCoroutine(_activeFadeCoroutine);
            if (_debounceCoroutine != null) StopCoroutine(_debounceCoroutine);
            // Runs after the coroutines are stopped, so no fade or switch continues once the
            // players are gone.
            StopAllManagedSounds(); // Ensure all audio handled
        }
    }
}
