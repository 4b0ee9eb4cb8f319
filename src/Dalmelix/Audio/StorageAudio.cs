/*
 * Plays one sound when an item goes into a storage and another when an item comes out, both at
 * this object's position. The item argument of each event is not used. Subscriptions live between
 * OnEnable and OnDisable, and Reset fills the storage reference from the same GameObject.
 */
using MELRALIX.Audio;
using UnityEngine;

namespace Dalmelix.Audio
{
    public class StorageAudio : MonoBehaviour
    {
        [SerializeField] private Gameplay.Storage.StorageBehaviour _storage;

        [SerializeField] private AudioReference _insertAudio;
        [SerializeField] private AudioReference _removeAudio;

        private void OnEnable()
        {
            _storage.ItemInserted += OnItemInsert;
            _storage.ItemRemoved += OnItemRemoved;
        }

        private void OnDisable()
        {
            _storage.ItemInserted -= OnItemInsert;
            _storage.ItemRemoved -= OnItemRemoved;
        }

        private void OnItemInsert(GameObject item)
        {
            _insertAudio.Play(transform.position, false);
        }

        private void OnItemRemoved(GameObject item)
        {
            _removeAudio.Play(transform.position, false);
        }

        private void Reset()
        {
            _storage = GetComponent<Gameplay.Storage.StorageBehaviour>();
        }
    }
}
