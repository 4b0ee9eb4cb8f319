/*
 * Adds the InsertedItems set of ints to the base save format for
 * InsertItemToStorageConditionTrigger, stored under the key "Inserted", so the recorded items
 * survive a reload.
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
  public class ES3Type_InsertItemToStorageConditionTrigger : ES3Type_BaseQuestConditionTrigger<InsertItemToStorageConditionTrigger>
  {
    protected override void WriteComponent(object obj, ES3Writer writer)
    {
      base.WriteComponent(obj, writer);
      var instance = (InsertItemToStorageConditionTrigger)obj;
      // The property key is "Inserted", not the member name, and the read must use the same key.
      writer.WriteProperty("Inserted", instance.InsertedItems);
    }

    protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
    {
      await base.WriteComponentAsync(obj, writer);
      var instance = (InsertItemToStorageConditionTrigger)obj;
      await writer.WritePropertyAsync("Inserted", instance.InsertedItems);
    }

    protected override void ReadComponent<T>(ES3Reader reader, object obj)
    {
      var instance = (InsertItemToStorageConditionTrigger)obj;
      var isConditionMeetedOnSave = false;
      var isEnabledByDefault = false;
      // Starts empty, so a save without "Inserted" assigns an empty set rather than null.
      var insertedItems = new HashSet<int>();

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

          case "Inserted":
            // Replaces the default set with the deserialized one; the instance then holds this
            // set, not a merge with any items it already had.
            insertedItems = reader.Read<HashSet<int>>();
            break;
        }
      }

      instance.IsConditionMeet = isConditionMeetedOnSave;
      instance.InsertedItems = insertedItems;

      if (!isConditionMeetedOnSave && isEnabledByDefault)
      {
        Debug.LogWarning($"Enabling condition: {instance.name}");
        // Unlike the base, Enable is handed to the instance's InvokeNextFrame rather than
        // subscribed to a GameplayManager event.
        instance.InvokeNextFrame(instance.Enable);
      }
    }
  }
}
