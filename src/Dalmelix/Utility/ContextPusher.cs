/*
 * Lets scene wiring push or pop one configured input context group; both methods pass the same
 * `m_Context`, so callers pair them.
 */
using PolymindGames.InputSystem;
using UnityEngine;

namespace Dalmelix.Utility
{
    public class ContextPusher : MonoBehaviour
    {
        [SerializeField]
        private InputContextGroup m_Context;

        public void PushContext()
        {
            InputManager.PushContext(m_Context);
        }

        public void PopContext()
        {
            InputManager.PopContext(m_Context);
        }
    }
}
