/*
 * Connects a search field and a filter dropdown to callbacks handed in by Setup, relaying text
 * changes and the selected dropdown index.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;

namespace Dalmelix.UI.Shop
{
    public class UIFiltering : MonoBehaviour
    {
        [SerializeField] private TMP_InputField _inputField;
        [SerializeField] private TMP_Dropdown _dropdown;
        
        private UnityAction<string> _searchChanged;
        private UnityAction<int> _filterChanged;

        /// <summary>
        /// Until Setup has run, the callbacks are null and the listeners do nothing.
        /// </summary>
        private void OnEnable()
        {
            _inputField.onValueChanged.AddListener(OnSearchTextChanged);
            _dropdown.onValueChanged.AddListener(OnDropdownValueChanged);
        }
        
        private void OnDisable()
        {
            _inputField.onValueChanged.RemoveListener(OnSearchTextChanged);
            _dropdown.onValueChanged.RemoveListener(OnDropdownValueChanged);
        }

        
        public void Setup(IEnumerable<string> filters, UnityAction<string> searchChanged, UnityAction<int> filterChanged)
        {
            _searchChanged = searchChanged;
            _filterChanged = filterChanged;
            
            // Uses the no-notify setters, so resetting the field and the dropdown does not fire
            // the callbacks.
            _inputField.SetTextWithoutNotify(string.Empty);
            
            _dropdown.ClearOptions();
            _dropdown.AddOptions(filters.ToList());
            _dropdown.SetValueWithoutNotify(0);
        }

        private void OnSearchTextChanged(string text)
        {
            _searchChanged?.Invoke(text);
        }

        /// <summary>
        /// The index is the position in the filters sequence given to Setup, with 0 as the first.
        /// </summary>
        private void OnDropdownValueChanged(int filterId)
        {
            _filterChanged?.Invoke(filterId);
        }
    }
}
