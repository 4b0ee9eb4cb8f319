using System;
using UnityEngine;

namespace Dalmelix.Setup
{
    /// <summary>
    /// A scene named in data. Converts to and from its name, so a plain name can be passed where
    /// a reference is expected.
    /// </summary>
    [Serializable]
    public class SceneReference
    {
        [SerializeField] private string _sceneName;

        public string Name => _sceneName;

        public SceneReference()
        {
        }

        public SceneReference(string sceneName)
        {
            _sceneName = sceneName;
        }

        public override string ToString() => _sceneName;

        public static implicit operator string(SceneReference scene) => scene?._sceneName;

        public static implicit operator SceneReference(string sceneName) => new SceneReference(sceneName);
    }
}
