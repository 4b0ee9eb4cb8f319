using System;
using MELRALIX.Audio;
using MELRALIX.Components;

namespace Dalmelix
{
    /// <summary>
    /// An AudioReference with an inspector switch; callers play Value only when Enabled.
    /// </summary>
    [Serializable]
    public class ToggableAudioReference : ToggableComponent<AudioReference>
    {
        public ToggableAudioReference() { }
    }
}
