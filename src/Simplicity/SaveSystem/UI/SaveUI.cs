/*
 * Shows one filled save. Setup stores the data and rebinds the select and remove buttons to pass
 * it on. It then fills in the icon, title, play time, date and save-type label. The remove button
 * shows only for manual saves.
 */
using MELRALIX.Saving;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Simplicity.SaveSystem.UI
{
    public class SaveUI : MonoBehaviour
    {
        // ===== FIELDS ===== //
        
        [SerializeField] private RawImage _icon = null;
        [SerializeField] private TMP_Text _title = null;
        [SerializeField] private TMP_Text _playTime = null;
        [SerializeField] private TMP_Text _saveDate = null;
        [SerializeField] private TMP_Text _saveType = null;
        [SerializeField] private Button _select = null;
        [SerializeField] private Button _remove = null;

        [Space]
        [SerializeField] private LocalizedString _manualSaveText = null;
        [SerializeField] private LocalizedString _autoSaveText = null;
        [SerializeField] private LocalizedString _quickSaveText = null;

        
        private ISaveData _data;
        
        
        // ===== METHODS ===== //
        
        public void Setup(ISaveData data, UnityAction<ISaveData> onSelectRequest, UnityAction<ISaveData> onRemoveRequest)
        {
            _data = data;

             // Listeners are replaced rather than added, so a reused view calls only the latest
             // callbacks.
             _select.onClick.RemoveAllListeners();
             _select.onClick.AddListener(() =>
             {
                 // _data is read at click time, so the button reports the data from the latest
                 // Setup.
                 onSelectRequest?.Invoke(_data);
             });

             _remove.onClick.RemoveAllListeners();
             _remove.onClick.AddListener(() =>
             {
                 onRemoveRequest?.Invoke(_data);
             });
             
             // With no icon the image is disabled; the previous texture stays assigned but is not
             // shown.
             _icon.enabled = _data.Icon != null;
             if (_data.Icon != null)
             {
                 _icon.texture = _data.Icon;
             }

             // An empty title, a negative play time or an empty date clears the text,
             // so pooled slots carry nothing over from another save.
             if (!string.IsNullOrEmpty(_data.Title))
             {
                 _title.text = _data.Title;
             }
             else
             {
                 _title.text = string.Empty;
             }

             if (_data.PlayTime >= 0f)
             {
                 // Play time is floored to whole seconds before formatting; for example, 90.9
                 // becomes 90.
                 _playTime.text = StringFormater.FormatSecondsToCompleteTime(Mathf.FloorToInt(_data.PlayTime));
             }
             else
             {
                 _playTime.text = string.Empty;
             }

             if (!string.IsNullOrEmpty(_data.SaveDate))
             {
                 _saveDate.text = _data.SaveDate;
             }
             else
             {
                 _saveDate.text = string.Empty;
             }

             _remove.gameObject.SetActive(_data.SaveType == SaveType.ManualSave);
             // A SaveType other than the three listed shows an empty label.
             _saveType.text = _data.SaveType switch
             {
                 SaveType.ManualSave => _manualSaveText.GetLocalizedString(),
                 SaveType.QuickSave => _quickSaveText.GetLocalizedString(),
                 SaveType.AutoSave => _autoSaveText.GetLocalizedString(),
                 _ => string.Empty,
             };
        }
    }
}
