/*
 * Declares a gameplay manager that is notified when sound zones are entered or exited.
 */
using Dalmelix.Managers;

namespace Gameplay.Audio
{
    public interface IZoneSoundManager : IGameplayManager
    {
        void OnZoneEnter(SoundZone zone);
        void OnZoneExit(SoundZone zone);
    }
}
