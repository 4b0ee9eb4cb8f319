/*
 * Sealed listener component that specializes the generic game event listener for Job, JobGameEvent
 * and JobEvent, adding no members.
 */
using Dalmelix.Events;
using Dalmelix.Jobs;
using ScriptableObjectArchitecture;
using UnityEngine;

[AddComponentMenu("SO Architecture/Event Listeners/Job Event Listener")]
public sealed class JobGameEventListener : BaseGameEventListener<Job, JobGameEvent, JobEvent>
{
}
