/*
 * Combines the child triggers in m_Triggers into one condition. In Or mode the first child to meet
 * its condition completes this one; in And mode it completes when the last child does. Enabling
 * wires each child's ConditionMeet to this trigger, and disabling forwards OnTriggerDisabled to
 * each child.
 */
namespace Dalmelix.Quests.Conditions
{
  using System.Collections.Generic;
  using UnityEngine;
  using UnityEngine.Events;

  [AddComponentMenu("Quest Conditions/Compact Condition")]
  public class CompactConditionTrigger : BaseQuestConditionTrigger
  {
    public bool TriggersEnabled { get; set; }
    
    public override void OnTriggerDisabled()
    {
      foreach (var trigger in m_Triggers)
      {
        trigger.OnTriggerDisabled();
      }
    }

    public override void OnTriggerEnabled()
    {
      foreach (var trigger in m_Triggers)
      {
        trigger.OverrideCondition(null);
        trigger.ConditionMeet -= TriggerConditionMeet;
        // Removing before adding keeps exactly one subscription even when this trigger is enabled
        // repeatedly.
        trigger.ConditionMeet += TriggerConditionMeet;
        // Children get Enable only on the first enable; later enables only rewire them.
        if (!TriggersEnabled)
        {
          trigger.Enable();
        }
      }

      TriggersEnabled = true;
    }
    
    private void TriggerConditionMeet()
    {
      if (m_Mode == Mode.Or)
      {
        OnConditionMeet();
        return;
      }

      if (m_Mode == Mode.And)
      {
        foreach (var trigger in m_Triggers)
        {
          if (!trigger.IsConditionMeet)
          {
            return;
          }
        }

        OnConditionMeet();
      }
    }
    
    private void FindChildTriggers()
    {
      var triggers = GetComponentsInChildren<BaseQuestConditionTrigger>();
      foreach (var child in triggers)
      {
        // GetComponentsInChildren also returns components on this GameObject, this trigger
        // included.
        if (child == this) continue;
        if (!m_Triggers.Contains(child)) 
          m_Triggers.Add(child);
      }
    }

    private enum Mode
    {
      And,
      Or
    }

    [SerializeField]
    private List<BaseQuestConditionTrigger> m_Triggers = new List<BaseQuestConditionTrigger>();

    [SerializeField]
    private Mode m_Mode = Mode.Or;
  }
}
