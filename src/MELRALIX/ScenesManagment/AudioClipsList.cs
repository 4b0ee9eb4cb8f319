using System.Collections.Generic;
using UnityEngine;

namespace MELRALIX.ScenesManagment
{
    /// <summary>
    /// A named list of audio clips, such as a playlist.
    /// </summary>
    [CreateAssetMenu(menuName = "Audio/Create Audio Clips List")]
    public class AudioClipsList : ScriptableObject
    {
        public List<AudioClip> Clips = new List<AudioClip>();
    }
}
