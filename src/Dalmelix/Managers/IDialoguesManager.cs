/*
 * Gameplay manager that shows a DialogueSO and reports whether a dialogue is running. It exposes
 * the skip input action, and raises start and completion events both for whole dialogues and for
 * each Speech inside them.
 */
using Dalmelix.Gameplay.NPC;
using Dalmelix.Quests.Speeches;
using Dalmelix.UI;
using PolymindGames;
using Sirenix.OdinInspector;
using Toolbox;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Framework.UI;
using UnityEngine.InputSystem;

namespace Dalmelix.Managers
{
	public interface IDialoguesManager : IGameplayManager
	{
		InputActionReference SkipInput { get; }

        event UnityAction<DialogueSO> OnDialogueStarted;
        event UnityAction<DialogueSO> OnDialogueCompleted;

        event UnityAction<Speech> SpeechStarted;
        event UnityAction<Speech> SpeechCompleted;

        bool IsDialogueRunning { get; }

        void Show(DialogueSO speech);
	}
}
