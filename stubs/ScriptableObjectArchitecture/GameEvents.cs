// Stand-in for ScriptableObject-Architecture's game events: assets that pass a raised value to their listeners.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ScriptableObjectArchitecture
{
    public interface IGameEventListener<T>
    {
        void OnEventRaised(T value);
    }

    public abstract class GameEventBase<T> : ScriptableObject
    {
        private readonly List<IGameEventListener<T>> _listeners = new List<IGameEventListener<T>>();

        public void Raise(T value)
        {
            for (int i = _listeners.Count - 1; i >= 0; i--)
                _listeners[i].OnEventRaised(value);
        }

        public void AddListener(IGameEventListener<T> listener)
        {
            if (!_listeners.Contains(listener))
                _listeners.Add(listener);
        }

        public void RemoveListener(IGameEventListener<T> listener) => _listeners.Remove(listener);
    }

    public abstract class GameEvent<T> : GameEventBase<T> { }

    public abstract class BaseGameEventListener<TType, TEvent, TResponse> : MonoBehaviour, IGameEventListener<TType>
        where TEvent : GameEventBase<TType>
        where TResponse : UnityEvent<TType>
    {
        [SerializeField]
        protected TEvent _event;
        [SerializeField]
        protected TResponse _response;

        protected virtual void OnEnable()
        {
            if (_event != null)
                _event.AddListener(this);
        }

        protected virtual void OnDisable()
        {
            if (_event != null)
                _event.RemoveListener(this);
        }

        public void OnEventRaised(TType value) => _response?.Invoke(value);
    }
}
