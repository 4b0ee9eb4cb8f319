// Stand-in for PolymindGames' ICharacter/Character (framework): module lookup among the character's components, initialization.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PolymindGames
{
    public interface ICharacterModule
    {
        GameObject gameObject { get; }
        Transform transform { get; }
    }

    public interface ICharacter
    {
        GameObject gameObject { get; }
        Transform transform { get; }
        Transform ViewTransform { get; }
        Collider[] Colliders { get; }
        bool IsInitialized { get; }
        event UnityAction Initialized;
        T GetModule<T>() where T : class;
        void GetModule<T>(out T module) where T : class;
        bool TryGetModule<T>(out T module) where T : class;
    }

    public class Character : MonoBehaviour, ICharacter
    {
        [SerializeField] private Transform m_ViewTransform;

        private readonly Dictionary<Type, object> m_ModulesByType = new();
        private ICharacterModule[] m_Modules;
        private Collider[] m_Colliders;

        public Transform ViewTransform => m_ViewTransform != null ? m_ViewTransform : transform;
        public Collider[] Colliders => m_Colliders ??= GetComponentsInChildren<Collider>(true);
        public bool IsInitialized { get; private set; }

        public event UnityAction Initialized;
        public event UnityAction AfterInitialized;

        public T GetModule<T>() where T : class
        {
            TryGetModule(out T module);
            return module;
        }

        public void GetModule<T>(out T module) where T : class => TryGetModule(out module);

        public bool TryGetModule<T>(out T module) where T : class
        {
            if (m_ModulesByType.TryGetValue(typeof(T), out object found) && found is UnityEngine.Object obj && obj)
            {
                module = (T)found;
                return true;
            }

            module = FindModule<T>(false) ?? FindModule<T>(true);
            if (module == null)
                return false;

            m_ModulesByType[typeof(T)] = module;
            return true;
        }

        private T FindModule<T>(bool rescan) where T : class
        {
            if (m_Modules == null || rescan)
                m_Modules = GetComponentsInChildren<ICharacterModule>(true);

            foreach (ICharacterModule module in m_Modules)
            {
                if (module is T found && module is UnityEngine.Object obj && obj)
                    return found;
            }

            return null;
        }

        protected virtual void Awake()
        {
            m_Modules = GetComponentsInChildren<ICharacterModule>(true);
        }

        protected virtual void Start()
        {
            IsInitialized = true;

            foreach (CharacterBehaviour behaviour in GetComponentsInChildren<CharacterBehaviour>(true))
                behaviour.TryEnableBehaviour();

            foreach (InputSystem.Behaviours.CharacterInputBehaviour behaviour in GetComponentsInChildren<InputSystem.Behaviours.CharacterInputBehaviour>(true))
                behaviour.TryEnableBehaviour();

            Initialized?.Invoke();
            AfterInitialized?.Invoke();
        }
    }
}
