/*
 * Button for an empty save slot. Setup replaces any earlier click binding, so a reused slot
 * reports only the latest save data to the latest selected callback.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Simplicity.SaveSystem.UI
{
    public class EmptySaveUI : MonoBehaviour
    {
        // ===== FIELDS ===== //
        
        [SerializeField] private Button _select = null;
        
        private ISaveData _save;

        
        // ===== INITIALIZATION ===== //
        
        public void Setup(ISaveData saveData, UnityAction<ISaveData> selected)
        {
            _save = saveData;
            
             _select.onClick.RemoveAllListeners();
             _select.onClick.AddListener(() =>
             {
                 selected?.Invoke(saveData);
             });
        }
    }
}
