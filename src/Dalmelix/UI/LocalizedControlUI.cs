using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Dalmelix.UI
{
    /// <summary>
    /// Shows the control bound to an input action, e.g. the key that closes a window.
    /// </summary>
    public class LocalizedControlUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text _controlText;

        public void Set(InputActionReference action)
        {
            if (_controlText == null)
                return;

            InputAction inputAction = action != null ? action.action : null;

            _controlText.text = inputAction != null && inputAction.bindings.Count > 0
                ? inputAction.bindings[0].ToDisplayString()
                : string.Empty;
        }
    }
}
