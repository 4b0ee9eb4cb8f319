// Stand-in for ScriptableObject-Architecture's variables: assets that hold a value and raise an event when it changes.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace ScriptableObjectArchitecture
{
    public abstract class BaseVariable<T> : ScriptableObject
    {
        [SerializeField]
        protected T _value;

        public virtual T Value
        {
            get => _value;
            set => _value = value;
        }

        public static implicit operator T(BaseVariable<T> variable) => variable.Value;

        public override string ToString() => _value == null ? "null" : _value.ToString();
    }

    public abstract class BaseVariable<T, TEvent> : BaseVariable<T> where TEvent : UnityEvent<T>
    {
        [SerializeField]
        private TEvent _event;

        public override T Value
        {
            get => _value;
            // This stub stores any value it is given and then invokes the serialized UnityEvent,
            // with no read-only or clamping option such as the package's variables offer.
            set
            {
                _value = value;
                _event?.Invoke(value);
            }
        }
    }

    [Serializable] public class BoolEvent : UnityEvent<bool> { }
    [Serializable] public class FloatEvent : UnityEvent<float> { }
    [Serializable] public class IntEvent : UnityEvent<int> { }
    [Serializable] public class Vector2Event : UnityEvent<Vector2> { }

    [CreateAssetMenu(menuName = "Variables/bool")]
    public class BoolVariable : BaseVariable<bool, BoolEvent> { }

    [CreateAssetMenu(menuName = "Variables/float")]
    public class FloatVariable : BaseVariable<float, FloatEvent> { }

    [CreateAssetMenu(menuName = "Variables/int")]
    public class IntVariable : BaseVariable<int, IntEvent> { }

    [CreateAssetMenu(menuName = "Variables/Vector2")]
    public class Vector2Variable : BaseVariable<Vector2, Vector2Event> { }
}
