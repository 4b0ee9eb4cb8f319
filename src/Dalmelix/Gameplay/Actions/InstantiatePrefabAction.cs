/*
 * Gameplay action that spawns _prefab as a root object at _target's world position and rotation,
 * once per Invoke.
 */
using UnityEngine;

namespace Dalmelix.Gameplay.Actions
{
    [System.Serializable]
    public class InstantiatePrefabAction : IGameplayAction
    {
        [SerializeField] private GameObject _prefab;
        [SerializeField] private Transform _target;
        public void Invoke()
        {
            Object.Instantiate(_prefab, _target.position, _target.rotation);
        }
    }
}
