using Dalmelix.Jobs;
using ScriptableObjectArchitecture;
using UnityEngine;

namespace Dalmelix.Events
{
    /// <summary>
    /// Game event asset raised with a Job (accepted, completed).
    /// </summary>
    [CreateAssetMenu(menuName = "Gameplay/Events/Job Event")]
    public sealed class JobGameEvent : GameEvent<Job>
    {
    }
}
