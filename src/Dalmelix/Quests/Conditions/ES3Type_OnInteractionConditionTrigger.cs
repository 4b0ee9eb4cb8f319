/*
 * Adds the Interacted set of long values to the base save format for
 * OnInteractionConditionTrigger. It restores the set on load before possibly re-enabling the
 * condition.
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
  public class ES3Type_OnInteractionConditionTrigger : ES3Type_BaseQuestConditionTrigger<OnInteractionConditionTrigger>
  {
    protected override void WriteComponent(object obj, ES3Writer writer)
    {
      base.WriteComponent(obj, writer);

      var instance = (OnInteractionConditionTrigger)obj;
      writer.WriteProperty("Interacted", instance.Interacted);
    }

    protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
    {
      await base.WriteComponentAsync(obj, writer);

      var instance = (OnInteractionConditionTrigger)obj;
      await writer.WritePropertyAsync("Interacted", instance.Interacted);
    }

    protected override void ReadComponent<T>(ES3Reader reader, object obj)
    {
      var instance = (OnInteractionConditionTrigger)obj;
      var isConditionMeetedOnSave = false;
      var isEnabledByDefault = false;
      // Starts null, unlike the other set-based readers here, so a save without "Interacted"
      // leaves Interacted null, and code that uses it must handle that.
      HashSet<long> eventCollider = null;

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

          case "Interacted":
            eventCollider = reader.Read<HashSet<long>>();
            break;
        }
      }

      instance.IsConditionMeet = isConditionMeetedOnSave;
      // Assigned even when null, replacing whatever set the instance held before loading.
      instance.Interacted = eventCollider;

      if (!isConditionMeetedOnSave && isEnabledByDefault)
      {
        Debug.LogWarning($"Enabling condition: {instance.name}");
        // Enable waits for GameplayManager.AfterObjectsStateLoaded instead of LoadingFinished,
        // which the base read uses. Example: a save that is enabled and unmet subscribes; a save
        // that is met does not.
        GameplayManager.AfterObjectsStateLoaded += new UnityAction(instance.Enable);
      }
    }
  }
}
