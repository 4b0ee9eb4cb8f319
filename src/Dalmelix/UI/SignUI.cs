/*
 * Runs the sign editing panel. It streams text and colour changes to the caller live while
 * editing. Cancel sends the original values back, and Save just keeps what was already sent. Show
 * stores the caller's callbacks and the starting values, then pushes input, UI, escape and cursor
 * state. Close pops that state, fires the completion callback, and drops all callbacks. Colour
 * buttons are built once from the palette on attachment. Text is trimmed to at most two lines.
 */
using TMPro;
using System;
using MELRALIX.UI;
using DG.Tweening;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MELRALIX.ScenesManagment;
using System.Collections.Generic;
using PolymindGames.UISystem;
using PolymindGames.InputSystem;
using Sirenix.OdinInspector;
using PolymindGames;

namespace Dalmelix.UI
{
    public class SignUI : PlayerUIBehaviour
    {
        private static SignUI _instance;

        [SerializeField] private InputContextGroup m_InputContext;
        [SerializeField] private UIContextGroup m_UIContext;
        [SerializeField] private PanelUI _panel;

        [SerializeField] private TMP_InputField _inputField;
        [SerializeField] private TMP_Text _limitText;
        [SerializeField] private ExtendedButton _saveButton;
        [SerializeField] private ExtendedButton _cancelButton;

        [SerializeField] private RectTransform _colorsHolder;
        [SerializeField] private GameObject _colorPickerPrefab;
        /// <summary>
        /// One spawned button per palette colour. They are created in OnAttachment and not rebuilt
        /// by Show.
        /// </summary>
        private readonly List<GameObject> _colorsPool = new List<GameObject>();
        [SerializeField] private ColorsList _colors;

        /// <summary>
        /// Caller callbacks for the current editing session. They are cleared in Close, so input
        /// after closing reaches no one.
        /// </summary>
        private UnityEngine.Events.UnityAction<Color> _onColorChanged;
        private UnityEngine.Events.UnityAction _onEditionCompleted;
        private UnityEngine.Events.UnityAction<string> _onTextChanged;

        /// <summary>
        /// Values from when the panel opened, replayed by Cancel to undo live previews.
        /// </summary>
        private string _defaultText;
        private Color _defaultColor;

        /// <summary>
        /// How long Close waits before popping the input context.
        /// </summary>
        private float _inputRestoreDelay;

        public static void Show(string currentText, Color currentColor, float inputRestoreDelay, UnityEngine.Events.UnityAction<string> onTextChanged = null, UnityEngine.Events.UnityAction<Color> onColorChanged = null, UnityEngine.Events.UnityAction onEditionCompleted = null)
        {
            if (_instance != null)
            {
                _instance.Show_Internal(currentText, currentColor, inputRestoreDelay, onTextChanged, onColorChanged, onEditionCompleted);
            }
        }
        protected override void OnAttachment()
        {
            _instance = this;

            _inputField.onValueChanged.AddListener(OnTextChanged);
            _saveButton.onClick.AddListener(Save);
            _cancelButton.onClick.AddListener(Cancel);

            foreach (var color in _colors.Colors)
            {
                var go = Instantiate(_colorPickerPrefab, _colorsHolder);
                go.SetActive(true);
                go.GetComponentInChildren<Image>().color = color;
                // The foreach variable is fresh each iteration, so each button's lambda sends its
                // own palette colour.
                go.GetComponentInChildren<ExtendedButton>().onClick.AddListener(() => OnColorSeleced(color));

                _colorsPool.Add(go);
            }
        }
        protected override void OnDetachment()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        private void Show_Internal(string currentText, Color currentColor, float inputRestoreDelay, UnityEngine.Events.UnityAction<string> onTextChanged = null, UnityEngine.Events.UnityAction<Color> onColorChanged = null, UnityEngine.Events.UnityAction onEditionCompleted = null)
        {
            // The starting text and colour are kept here so Cancel can restore them.
            _defaultText = currentText;
            _defaultColor = currentColor;
            _inputField.text = currentText;
            _onTextChanged = onTextChanged;
            _onColorChanged = onColorChanged;
            _onEditionCompleted = onEditionCompleted;

            _inputRestoreDelay = inputRestoreDelay;

            // Sets the counter for the starting text right away instead of waiting for an edit.
            UpdateLimitText(currentText);

            _panel.Show(isVisible: true);

            InputManager.PushContext(m_InputContext);
            InputManager.PushEscapeCallback(Cancel);

            PlayerUIManager.PushContext(m_UIContext);
            CursorLocker.AddCursorUnlocker(this);

            // Focuses the field and starts text entry, so typing works without a click.
            _inputField.Select();
            _inputField.ActivateInputField();
        }

        private void Cancel()
        {
            // Restores the field, then tells the caller the original text and colour so any
            // preview applied while editing is undone.
            _inputField.text = _defaultText;
            _onTextChanged?.Invoke(_defaultText);
            _onColorChanged?.Invoke(_defaultColor);

            Close();
        }
        /// <summary>
        /// Nothing is applied here, because every change already reached the caller through the
        /// live callbacks.
        /// </summary>
        private void Save()
        {
            Close();
        }
        private void Close()
        {
            _panel.Show(isVisible: false);

            // Only the input context pop goes through InvokeAction with _inputRestoreDelay. The
            // escape callback, UI context and cursor are released at once.
            this.InvokeAction(_inputRestoreDelay, () => InputManager.PopContext(m_InputContext));

            InputManager.PopEscapeCallback(Cancel);
            PlayerUIManager.PopContext(m_UIContext);
            CursorLocker.RemoveCursorUnlocker(this);

            // Completion fires before the callbacks are cleared, so the caller is still told the
            // session ended.
            _onEditionCompleted?.Invoke();
            _onTextChanged = null;
            _onColorChanged = null;
            _onEditionCompleted = null;
        }

        private void OnTextChanged(string text)
        {
            // "\r\n" is listed first so Windows line breaks split once, not twice. Example:
            // "A\nB\nC" gives three parts and is rewritten to "A\nB". Mixed breaks are joined back
            // with "\n".
            string[] paragraphs = text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
            if (paragraphs.Length > 2)
            {
                // This branch only trims. Callbacks and the counter update when the trimmed text
                // comes back through onValueChanged.
                _inputField.text = string.Join("\n", paragraphs, 0, 2);
            }
            else
            {
                _onTextChanged?.Invoke(text);
                UpdateLimitText(text);
            }
        }
        
        private void UpdateLimitText(string text)
        {
            // Null counts as 0. Example: "Hello" with a limit of 30 shows "5/30".
            int length = (text != null) ? text.Length : 0;
            _limitText.text = $"{length}/{_inputField.characterLimit}";
        }

        private void OnColorSeleced(Color color)
        {
            _onColorChanged?.Invoke(color);
        }
    }
}
