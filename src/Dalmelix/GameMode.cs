using UnityEngine;

namespace Dalmelix
{
    /// <summary>
    /// Base of the scene's game mode; subclasses set the scene up in Start.
    /// </summary>
    public class GameMode : MonoBehaviour
    {
        protected virtual void Start()
        {
        }
    }
}
