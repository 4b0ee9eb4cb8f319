/*
 * Typewriter effect that reveals a localized string one character at a time over a set duration.
 * Each partial rich-text string goes to OnChange and the end goes to OnDone. SetData subscribes to
 * the string's localization changes and starts the reveal coroutine on the given MonoBehaviour.
 * Rebuild keeps the typed prefix visible and puts the untyped rest after the InvisibleColor tag.
 * Stop unsubscribes and halts the coroutine, and Skip pushes the full text before stopping.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix
{
	public class DialogueStringByLetter
	{
		private const string InvisibleColor = "<color=#0000>";
		private const string ColorEndTag = "</color>";

		private float _duration;
		private Coroutine _coroutine;
		private MonoBehaviour _coroutineParent;

		private int _currentDataIndex;
		private int _currentIndex;
		private LocalizedString _dataString;
		private string _dataValue;

		private bool _isUnscaledTime;
		private readonly StringBuilder _stringBuilder = new();

		private float _timePerCharacter;
		private WaitForSeconds _waitForCharacter;
		private WaitForSecondsRealtime _waitForCharacterUnscaled;

		public Action<string> OnChange;
		public Action OnDone;

		public void SetData(LocalizedString data, float duration, MonoBehaviour coroutineParent,
			bool isUnscaledTime = false)
		{
			// Detaches from the previous string so its language changes no longer rebuild this
			// text.
			if (_dataString != null && !_dataString.IsEmpty)
			{
				_dataString.StringChanged -= OnDataValueChange;
				_dataString = null;
			}

			_coroutineParent = coroutineParent;
			_duration = duration;
			_isUnscaledTime = isUnscaledTime;
			_currentIndex = 0;
			_currentDataIndex = 0;
			_dataString = data;

			// An empty string finishes at once: listeners get an empty text and OnDone, and no
			// coroutine starts.
			if (_dataString.IsEmpty)
			{
				_stringBuilder.Clear();
				OnChange?.Invoke("");
				OnDone?.Invoke();
				return;
			}

			_dataValue = _dataString.GetLocalizedString();
			_dataString.StringChanged += OnDataValueChange;
			Rebuild();

			_coroutine = _coroutineParent.StartCoroutine(StringChangerCoroutine());
		}

		private void OnDataValueChange(string dataValue)
		{
			if (_dataValue.Equals(dataValue))
				return;

			_dataValue = dataValue;
			Rebuild();
		}

		private void Rebuild()
		{
			// Rebuilding dialog to take into account progress of currently typed text
			_stringBuilder.Clear();
			// Clamped because a new translation can be shorter than the part already typed.
			_currentDataIndex = Math.Min(_currentDataIndex, _dataValue.Length);
			_stringBuilder.Append(_dataValue.Substring(0, _currentDataIndex));
			_stringBuilder.Append(InvisibleColor);
			_stringBuilder.Append(_dataValue.Substring(_currentDataIndex, _dataValue.Length - _currentDataIndex));

			_currentIndex = _currentDataIndex;
			var waitableCharCount = _dataValue.Count(IsWaitableCharacter);
			// Only non-whitespace characters wait, so the duration is shared among them: 2 seconds
			// over "Hi there" gives 7 waits of about 0.286 s.
			_timePerCharacter = _duration / waitableCharCount;
			// Both wait objects are created once per rebuild and reused for every character.
			_waitForCharacterUnscaled = new WaitForSecondsRealtime(_timePerCharacter);
			_waitForCharacter = new WaitForSeconds(_timePerCharacter);
		}

		public void Stop()
		{
			if (_dataString != null && !_dataString.IsEmpty)
			{
				_dataString.StringChanged -= OnDataValueChange;
				_dataString = null;
			}

			if (_coroutine != null)
			{
				_coroutineParent.StopCoroutine(_coroutine);
				_coroutine = null;
			}
		}

		public void Skip()
		{
			// Skip shows the full text but stops the coroutine before it can invoke OnDone.
			OnChange?.Invoke(_dataString.GetLocalizedString());
			Stop();
		}

		private IEnumerator StringChangerCoroutine()
		{
			while (_currentDataIndex < _dataValue.Length)
			{
				var nextChar = _dataValue[_currentDataIndex];

				if (IsWaitableCharacter(nextChar))
				{
					object waitForCharacter;
					if (!_isUnscaledTime)
						waitForCharacter = _waitForCharacter;
					else
						waitForCharacter = _waitForCharacterUnscaled;

					yield return waitForCharacter;
				}

				// The character is inserted just before the tag, and its hidden copy, now the
				// tag's length plus one further on, is removed: at index 0, "<tag>ab" becomes
				// "a<tag>b".
				_stringBuilder.Insert(_currentIndex, nextChar);
				_stringBuilder.Remove(_currentIndex + InvisibleColor.Length + 1, 1);
				_currentIndex++;
				_currentDataIndex++;

				OnChange?.Invoke(_stringBuilder.ToString());
			}

			OnDone?.Invoke();
		}

		private bool IsWaitableCharacter(char c)
		{
			return !char.IsWhiteSpace(c);
		}
	}
}
