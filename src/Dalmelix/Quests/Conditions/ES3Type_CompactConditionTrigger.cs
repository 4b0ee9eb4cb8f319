/*
 * Extends the base save format for CompactConditionTrigger with a third bool, TriggersEnabled. It
 * is written after the base flags and read back by name alongside them.
 */
namespace Dalmelix.Quests.Conditions
{
  using Dalmelix.Managers;
  using Dalmelix.Managers.SaveManagement;
  using System.Threading.Tasks;
  using UnityEngine;
  using UnityEngine.Events;

  [UnityEngine.Scripting.Preserve]
  public class ES3Type_CompactConditionTrigger : ES3Type_BaseQuestConditionTrigger<CompactConditionTrigger>
  {
    /// <summary>
    /// The base writes first, so the stored order is IsEnabled, IsConditionMeet, TriggersEnabled.
    /// Reading matches by name, so it does not rely on this order.
    /// </summary>
    protected override void WriteComponent(object obj, ES3Writer writer)
    {
      base.WriteComponent(obj, writer);

      var instance = (CompactConditionTrigger)obj;
      writer.WriteProperty("TriggersEnabled", instance.TriggersEnabled);
    }

    protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
    {
      await base.WriteComponentAsync(obj, writer);

      var instance = (CompactConditionTrigger)obj;
      await writer.WritePropertyAsync("TriggersEnabled", instance.TriggersEnabled);
    }

    /// <summary>
    /// This does not call the base read, so it repeats the flag handling; any change to the base
    /// read must be copied here.
    /// </summary>
    protected override void ReadComponent<T>(ES3Reader reader, object obj)
    {
      var instance = (CompactConditionTrigger)obj;
      var isConditionMeetedOnSave = false;
      var isEnabledByDefault = false;
      var areTriggersEnabled = false;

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

          case "TriggersEnabled":
            areTriggersEnabled = reader.Read<bool>(ES3Types.ES3Type_bool.Instance);
            break;
        }
      }

      instance.IsConditionMeet = isConditionMeetedOnSave;
      // TriggersEnabled is assigned straight from the save, unlike IsEnabled, which only leads to
      // a deferred Enable call. A missing key sets it false.
      instance.TriggersEnabled = areTriggersEnabled;

      if (!isConditionMeetedOnSave && isEnabledByDefault)
      {
        Debug.LogWarning($"Enabling condition: {instance.name}");
        GameplayManager.LoadingFinished += new UnityAction(instance.Enable);
      }
    }
  }
}
