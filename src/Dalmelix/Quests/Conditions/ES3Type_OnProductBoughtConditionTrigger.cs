/*
 * Adds BoughtItems, a set of strings, to the base save format for OnProductBoughtConditionTrigger,
 * and restores it together with the two base flags.
 */
namespace Dalmelix.Quests.Conditions
{
  using Dalmelix.Managers;
  using Dalmelix.Managers.SaveManagement;
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using UnityEngine;
  using UnityEngine.Events;

  [UnityEngine.Scripting.Preserve]
  public class ES3Type_OnProductBoughtConditionTrigger : ES3Type_BaseQuestConditionTrigger<OnProductBoughtConditionTrigger>
  {
    protected override void WriteComponent(object obj, ES3Writer writer)
    {
      base.WriteComponent(obj, writer);
      var instance = (OnProductBoughtConditionTrigger)obj;
      // The key "BoughtItems" must match the case label in ReadComponent, or the default branch
      // skips the set on load.
      writer.WriteProperty("BoughtItems", instance.BoughtItems);
    }

    protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
    {
      await base.WriteComponentAsync(obj, writer);
      var instance = (OnProductBoughtConditionTrigger)obj;
      await writer.WritePropertyAsync("BoughtItems", instance.BoughtItems);
    }

    protected override void ReadComponent<T>(ES3Reader reader, object obj)
    {
      var instance = (OnProductBoughtConditionTrigger)obj;
      var isConditionMeetedOnSave = false;
      var isEnabledByDefault = false;
      // Starts as an empty set, so a save lacking "BoughtItems" clears the instance's set instead
      // of leaving it null.
      var boughtItems = new HashSet<string>();

      foreach (string propertyName in reader.Properties)
      {
        switch (propertyName)
        {
          default:
            reader.Skip();
            break;

          case "IsEnabled":
            isEnabledByDefault = reader.Read<bool>(ES3Types.ES3Type_bool.Instance);
            break;

          case "IsConditionMeet":
            isConditionMeetedOnSave = reader.Read<bool>(ES3Types.ES3Type_bool.Instance);
            break;

          case "BoughtItems":
            boughtItems = reader.Read<HashSet<string>>();
            break;
        }
      }

      instance.IsConditionMeet = isConditionMeetedOnSave;
      // Assigned unconditionally, overwriting any items collected before the load.
      instance.BoughtItems = boughtItems;

      if (!isConditionMeetedOnSave && isEnabledByDefault)
      {
        Debug.LogWarning($"Enabling condition: {instance.name}");
        // Re-enabling is deferred to GameplayManager.AfterObjectsStateLoaded, the same event the
        // interaction reader uses, not LoadingFinished. If the condition was met on save, Enable
        // is never subscribed.
        GameplayManager.AfterObjectsStateLoaded += new UnityAction(instance.Enable);
      }
    }
  }
}
