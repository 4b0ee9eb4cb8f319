using Dalmelix.Jobs;
using Dalmelix.Managers;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Gameplay.NPC
{
    /// <summary>
    /// The root of an NPC: who it is, and its behaviours (found among active children by their
    /// interfaces), which it sets up in Start before raising Initialized. In a loaded game it is set
    /// up once the managers are, before the saved state is read, so the state finds its behaviours.
    /// </summary>
    public class NpcPlayer : MonoBehaviour
    {
        [SerializeField] private NPCData _npcData;

        private ComponentsCache<INpcBehaviour> _behaviours;
        private INpcManager _npcManager;

        public NPCData NpcData => _npcData;
        public bool IsInitialized { get; private set; }

        public event UnityAction Initialized;

        private void Awake()
        {
            _behaviours = new ComponentsCache<INpcBehaviour>(gameObject);
            if (GameplayManager.IsLoading && !GameplayManager.IsInitialized)
                GameplayManager.Initialized += Setup;
        }

        private void Start() => Setup();

        private void Setup()
        {
            GameplayManager.Initialized -= Setup;
            if (IsInitialized)
                return;

            if (GameplayManager.TryGetManager(out _npcManager))
                _npcManager.RegisterNpc(this);

            foreach (var behaviour in _behaviours.Components)
                behaviour.Setup(this);

            IsInitialized = true;
            Initialized?.Invoke();
        }

        private void OnDestroy()
        {
            _npcManager?.UnregisterNpc(this);
        }

        public bool TryGetBehaviour<T>(out T behaviour) where T : class, INpcBehaviour
        {
            if (_behaviours == null)
                _behaviours = new ComponentsCache<INpcBehaviour>(gameObject);

            return _behaviours.TryGetComponent(out behaviour);
        }

        public void GetBehaviour<T>(out T behaviour) where T : class, INpcBehaviour
        {
            TryGetBehaviour(out behaviour);
        }
    }
}
