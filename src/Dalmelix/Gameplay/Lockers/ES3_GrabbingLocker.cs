/*
 * Easy Save type that saves a grabbing locker's StartTriggered flag through the shared generic
 * base.
 */
using Dalmelix.Gameplay.Lockers;
using ES3Types;
using UnityEngine;

namespace Dalmelix.Gameplay.Lockers
{
    [UnityEngine.Scripting.Preserve]
    public class ES3_GrabbingLocker : ES3_IStateLocker<GrabbingLocker>
    {
    }
}
