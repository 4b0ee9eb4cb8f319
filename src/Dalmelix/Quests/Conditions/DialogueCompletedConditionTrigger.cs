/*
 * Completes the stage when the dialogues manager reports that the configured DialogueSO has
 * finished; other dialogues are ignored.
 */
namespace Dalmelix.Quests.Conditions
{
  using Dalmelix.Managers;
  using Dalmelix.Quests.Speeches;
  using UnityEngine;

  [AddComponentMenu("Quest Conditions/Dialogue Completed")]
  public class DialogueCompletedConditionTrigger : BaseQuestConditionTrigger
  {
    public override void OnTriggerEnabled()
    {
      // Without a dialogues manager nothing is subscribed, and the condition can't complete
      // through this trigger.
      if (GameplayManager.TryGetManager(out _dialoguesManager))
      {
        _dialoguesManager.OnDialogueCompleted += OnDialoguesCompleted;
      }
    }

    public override void OnTriggerDisabled()
    {
      if (_dialoguesManager != null)
      {
        _dialoguesManager.OnDialogueCompleted -= OnDialoguesCompleted;
      }
    }

    private void OnDialoguesCompleted(DialogueSO speech)
    {
      if (speech == _dialogue)
      {
        OnConditionMeet();
      }
    }
    
    [SerializeField]
    private DialogueSO _dialogue;
    
    private IDialoguesManager _dialoguesManager;
  }
}
