/*
 * Easy Save type that saves an interaction locker's StartTriggered flag through the shared generic
 * base.
 */
using Dalmelix.Gameplay.Lockers;
using ES3Types;

namespace Dalmelix.Gameplay.Lockers
{
    [UnityEngine.Scripting.Preserve]
    public class ES3_InteractionLocker : ES3_IStateLocker<InteractionLocker>
    {
    }
}
