/*
 * Serializable holders that pair an enabled flag with one or two values. The setters only assign
 * and raise no events. ToggableFloat is the concrete float version, marked [Serializable].
 */
using UnityEngine;

namespace MELRALIX.Components
{
    public abstract class ToggableComponent<T>
    {
        [SerializeField] protected bool _enabled;
        [SerializeField] protected T _value;

        public T Value => _value;
        public bool Enabled => _enabled;

        public void Set(T value)
        {
            _value = value;
        }

        public void Enable(bool enabled)
        {
            _enabled = enabled;
        }
    }

    public abstract class ToggableComponent<T, N>
    {
        [SerializeField] private bool _enabled;
        [SerializeField] private T _first;
        [SerializeField] private N _second;

        public bool Enabled => _enabled;
        public T First => _first;
        public N Second => _second;

        public void SetFirst(T value) 
        {
            _first = value;
        }

        public void SetSecond(N value) 
        {
            _second = value;
        }

        public void Enable(bool enabled)
        {
            _enabled = enabled;
        }
    }

    [System.Serializable]
    public class ToggableFloat : ToggableComponent<float>
    {
        public ToggableFloat() { }
    }
}
