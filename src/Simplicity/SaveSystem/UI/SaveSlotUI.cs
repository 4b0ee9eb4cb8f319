/*
 * Holds two views for one slot and shows exactly one of them. A slot with data gets the filled
 * view, wired to select and remove; an empty slot gets the empty view, wired only to select.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Simplicity.SaveSystem.UI
{
    public class SaveSlotUI : MonoBehaviour
    {
        // ===== FIELDS ===== //
        
        [SerializeField] private SaveUI _save;
        [SerializeField] private EmptySaveUI _emptySave;


        // ===== UNITY MESSAGES ===== //
        
        public void Awake()
        {
            // Both start hidden so nothing shows until Setup picks one of them.
            _save.gameObject.SetActive(false);
            _emptySave.gameObject.SetActive(false);
        }

        
        // ===== METHODS ===== //
        
        public void Setup(ISaveData data, UnityAction<ISaveData> onSelectRequest, UnityAction<ISaveData> onRemoveRequest)
        {
            // Each branch deactivates the other view, so a reused slot never shows both.
            if (data.HasData)
            {
                _emptySave.gameObject.SetActive(false);
                _save.gameObject.SetActive(true);
                _save.Setup(data, onSelectRequest, onRemoveRequest);
            }
            else
            {
                _save.gameObject.SetActive(false);
                _emptySave.gameObject.SetActive(true);
                _emptySave.Setup(data, onSelectRequest);
            }
        }
    }
}
