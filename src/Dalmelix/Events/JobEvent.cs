using System;
using Dalmelix.Jobs;
using UnityEngine.Events;

namespace Dalmelix.Events
{
    /// <summary>
    /// Inspector response of a JobGameEventListener.
    /// </summary>
    [Serializable]
    public sealed class JobEvent : UnityEvent<Job>
    {
    }
}
