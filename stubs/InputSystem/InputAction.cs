// Stand-in for Unity's Input System actions (InputSystem package): actions hold a value and raise their events when the host or a test fires them.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    [Serializable]
    public struct InputBinding
    {
        [SerializeField] private string m_Path;

        public InputBinding(string path) => m_Path = path;

        public string ToDisplayString()
        {
            if (string.IsNullOrEmpty(m_Path)) return string.Empty;
            // Keeps only the last path segment and uppercases its first letter, so
            // "<Keyboard>/leftShift" gives "LeftShift", where the Input System uses the control's
            // display name.
            string control = m_Path.Substring(m_Path.LastIndexOf('/') + 1);
            return control.Length == 0 ? control : char.ToUpperInvariant(control[0]) + control.Substring(1);
        }
    }

    [Serializable]
    public sealed class InputAction
    {
        private static readonly List<InputAction> s_FrameFlagged = new List<InputAction>();

        [SerializeField] private string m_Name;
        [SerializeField] private List<InputBinding> m_Bindings = new List<InputBinding>();
        private object m_Value;
        private bool m_Triggered;
        private bool m_Released;

        static InputAction()
        {
            EngineLoop.AfterLateUpdate += () =>
            {
                foreach (InputAction action in s_FrameFlagged) action.m_Triggered = action.m_Released = false;
                s_FrameFlagged.Clear();
            };
        }

        public InputAction(string name = null, string binding = null)
        {
            m_Name = name;
            if (binding != null) m_Bindings.Add(new InputBinding(binding));
        }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public string name => m_Name;
        public bool enabled { get; private set; }
        internal InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public IReadOnlyList<InputBinding> bindings => m_Bindings;
        public bool triggered => m_Triggered;

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            phase = InputActionPhase.Waiting;
        }

        public void Disable()
        {
            if (!enabled) return;
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed) Fire(InputActionPhase.Canceled);
            enabled = false;
            phase = InputActionPhase.Disabled;
        }

        public bool WasReleasedThisFrame() => m_Released;

        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (m_Value is TValue value) return value;
            // Unlike the Input System, which throws when TValue does not match the control's value
            // type, this stub converts IConvertible values and otherwise returns default.
            if (m_Value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(TValue)))
            {
                return (TValue)Convert.ChangeType(m_Value, typeof(TValue), System.Globalization.CultureInfo.InvariantCulture);
            }
            return default;
        }

        public void Fire(InputActionPhase newPhase, object value = null)
        {
            if (!enabled) return;
            m_Value = newPhase == InputActionPhase.Canceled ? null : value ?? m_Value ?? 1f;
            phase = newPhase == InputActionPhase.Canceled ? InputActionPhase.Waiting : newPhase;
            if (newPhase == InputActionPhase.Performed) m_Triggered = true;
            if (newPhase == InputActionPhase.Canceled) m_Released = true;
            if (m_Triggered || m_Released) s_FrameFlagged.Add(this);
            var context = new CallbackContext(this);
            switch (newPhase)
            {
                case InputActionPhase.Started: started?.Invoke(context); break;
                case InputActionPhase.Performed: performed?.Invoke(context); break;
                case InputActionPhase.Canceled: canceled?.Invoke(context); break;
            }
        }

        public readonly struct CallbackContext
        {
            internal CallbackContext(InputAction action)
            {
                this.action = action;
            }

            public InputAction action { get; }

            public TValue ReadValue<TValue>() where TValue : struct => action.ReadValue<TValue>();
        }
    }

    public class InputActionReference : ScriptableObject
    {
        [SerializeField] private InputAction m_Action;

        public InputAction action => m_Action ??= new InputAction(name);

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.m_Action = action;
            reference.name = action?.name;
            return reference;
        }
    }
}
