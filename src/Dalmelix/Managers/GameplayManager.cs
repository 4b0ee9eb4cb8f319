using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace Dalmelix.Managers
{
    /// <summary>
    /// Registry of the gameplay scene's managers and the order in which the scene starts. The
    /// scene's GameplaySceneLoader begins the scene in its Awake (IsLoading is right from then on)
    /// and runs Setup in its Start. Lookups work before that: managers not registered yet are
    /// found among the loaded objects.
    /// </summary>
    public static class GameplayManager
    {
        private static readonly List<IGameplayManager> _managers = new List<IGameplayManager>();
        private static readonly Dictionary<Type, IGameplayManager> _cache = new Dictionary<Type, IGameplayManager>();

        public static bool IsInitialized { get; private set; }
        public static bool IsLoading { get; private set; }

        /// <summary>
        /// Raised once every manager is set up; IsLoading may still be true.
        /// </summary>
        public static event UnityAction Initialized;
        /// <summary>
        /// Raised last, after a loaded game's state is in place.
        /// </summary>
        public static event UnityAction SetupFinished;
        /// <summary>
        /// The three load phases are raised in this order and each is cleared after it is raised,
        /// because loaders add one-shot handlers that never unsubscribe.
        /// </summary>
        public static event UnityAction LoadingObjectsState;
        public static event UnityAction AfterObjectsStateLoaded;
        public static event UnityAction LoadingFinished;

        public static IEnumerable<IGameplayManager> Managers => _managers;

        public static T GetManager<T>() where T : class, IGameplayManager
        {
            TryGetManager(out T manager);
            return manager;
        }

        public static void GetManager<T>(out T manager) where T : class, IGameplayManager
        {
            TryGetManager(out manager);
        }

        public static bool TryGetManager<T>(out T manager) where T : class, IGameplayManager
        {
            if (_cache.TryGetValue(typeof(T), out IGameplayManager cached) && IsAlive(cached))
            {
                manager = (T)cached;
                return true;
            }

            manager = Find<T>();

            if (manager == null)
            {
                CollectSceneManagers();
                manager = Find<T>();
            }

            if (manager == null)
                return false;

            _cache[typeof(T)] = manager;
            return true;
        }

        public static void Register(IGameplayManager manager)
        {
            if (manager != null && !_managers.Contains(manager))
                _managers.Add(manager);
        }

        public static void Unregister(IGameplayManager manager)
        {
            _managers.Remove(manager);
            _cache.Clear();
        }

        /// <summary>
        /// Starts a gameplay scene: a loaded game is read when a save slot with data waits.
        /// </summary>
        public static void BeginScene(bool isLoading)
        {
            IsInitialized = false;
            IsLoading = isLoading;
        }

        /// <summary>
        /// Sets every manager up once (they may look each other up inside Setup), raises
        /// Initialized, then, for a loaded game, reads the state through readState and raises the
        /// load phases, and last raises SetupFinished. Runs as the scene's coroutine.
        /// </summary>
        public static IEnumerator Setup(Action readState = null)
        {
            CollectSceneManagers();

            foreach (IGameplayManager manager in _managers.ToArray())
            {
                if (IsAlive(manager))
                    manager.Setup();
            }

            IsInitialized = true;
            Initialized?.Invoke();

            if (IsLoading)
            {
                readState?.Invoke();
                // The objects the state made again start before the next frame and must still
                // see IsLoading there, so the phases wait for it.
                yield return null;

                Raise(ref LoadingObjectsState);
                Raise(ref AfterObjectsStateLoaded);
                Raise(ref LoadingFinished);

                IsLoading = false;
            }

            SetupFinished?.Invoke();
        }

        /// <summary>
        /// Ends the gameplay scene: forgets the managers and drops every handler.
        /// </summary>
        public static void Clear()
        {
            _managers.Clear();
            _cache.Clear();

            IsInitialized = false;
            IsLoading = false;

            Initialized = null;
            SetupFinished = null;
            LoadingObjectsState = null;
            AfterObjectsStateLoaded = null;
            LoadingFinished = null;
        }

        private static void Raise(ref UnityAction phase)
        {
            UnityAction handlers = phase;
            phase = null;
            handlers?.Invoke();
        }

        private static T Find<T>() where T : class, IGameplayManager
        {
            _managers.RemoveAll(x => !IsAlive(x));

            foreach (IGameplayManager manager in _managers)
            {
                if (manager is T typed)
                    return typed;
            }

            return null;
        }

        private static void CollectSceneManagers()
        {
            foreach (MonoBehaviour behaviour in Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                if (behaviour is IGameplayManager manager)
                    Register(manager);
            }
        }

        private static bool IsAlive(IGameplayManager manager)
        {
            return manager is Object obj ? obj != null : manager != null;
        }
    }
}
