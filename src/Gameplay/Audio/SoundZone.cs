/*
 * Lets a scene object report player entry and exit to whichever IZoneSoundManager is registered
 * with GameplayManager; with none registered, both calls do nothing.
 */
using Dalmelix.Managers;
using UnityEngine;
using Sirenix.OdinInspector;
using PolymindGames;
using MELRALIX.Audio;

namespace Gameplay.Audio
{
    public class SoundZone : MonoBehaviour
    {
        [Tooltip("The profile containing all the sound data for this zone.")]
        public SoundZoneProfile zoneProfile;

        public void EnterZone()
        {
            // The manager is looked up on every call rather than stored, so it reflects whatever
            // manager is registered at that moment.
            if (GameplayManager.TryGetManager<IZoneSoundManager>(out var zoneSoundManager))
            {
                zoneSoundManager.OnZoneEnter(this);
            }
        }

        public void ExitZone()
        {
            if (GameplayManager.TryGetManager<IZoneSoundManager>(out var zoneSoundManager))
            {
                zoneSoundManager.OnZoneExit(this);
            }
        }
    }
}
