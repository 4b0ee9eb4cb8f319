/*
 * Character module that fades over a duration, with optional fade-in and fade-out callbacks.
 */
using UnityEngine.Events;

namespace Dalmelix.Player
{
    public interface ICameraEffectsHandler : PolymindGames.ICharacterModule
    {
        void Fade(float duration, UnityAction onFadedIn = null, UnityAction onFadedOut = null);
    }
}
