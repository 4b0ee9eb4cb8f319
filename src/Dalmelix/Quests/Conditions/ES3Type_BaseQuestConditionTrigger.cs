/*
 * Saves and restores quest condition trigger components through ES3 as two bool properties,
 * IsEnabled and IsConditionMeet. Each trigger type gets a subclass that closes the generic over
 * that type. Subclasses that store more state override all three methods, and their reads repeat
 * this logic rather than calling it.
 */
namespace Dalmelix.Quests.Conditions
{
  using Dalmelix.Managers;
  using Dalmelix.Managers.SaveManagement;
  using System.Threading.Tasks;
  using UnityEngine;
  using UnityEngine.Events;

  public abstract class ES3Type_BaseQuestConditionTrigger<TCondition> : ES3Types.ES3ComponentType where TCondition : BaseQuestConditionTrigger
  {
    /// <summary>
    /// Holds the last constructed instance. Because it is a static in a generic class, there is one
    /// such field per closed TCondition type.
    /// </summary>
    public static ES3Type_BaseQuestConditionTrigger<TCondition> Instance = null;

    public ES3Type_BaseQuestConditionTrigger() : base(typeof(TCondition))
    {
      Instance = this;
    }

    protected override void WriteComponent(object obj, ES3Writer writer)
    {
      var instance = (BaseQuestConditionTrigger)obj;
      writer.WriteProperty("IsEnabled", instance.IsEnabled, ES3Types.ES3Type_bool.Instance);
      writer.WriteProperty("IsConditionMeet", instance.IsConditionMeet, ES3Types.ES3Type_bool.Instance);
    }

    protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
    {
      var instance = (BaseQuestConditionTrigger)obj;
      await writer.WritePropertyAsync("IsEnabled", instance.IsEnabled, ES3Types.ES3Type_bool.Instance);
      await writer.WritePropertyAsync("IsConditionMeet", instance.IsConditionMeet, ES3Types.ES3Type_bool.Instance);
    }

    protected override void ReadComponent<T>(ES3Reader reader, object obj)
    {
      var instance = (BaseQuestConditionTrigger)obj;
      // Properties that are absent stay false, so a save with neither key loads as unmet and is
      // not re-enabled.
      var isConditionMeetedOnSave = false;
      var isEnabledByDefault = false;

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
        }
      }

      instance.IsConditionMeet = isConditionMeetedOnSave;

      // Example: a save with IsEnabled true and IsConditionMeet false subscribes Enable. A met or
      // disabled condition stays off, because IsEnabled is never assigned directly.
      if (!isConditionMeetedOnSave && isEnabledByDefault)
      {
        Debug.LogWarning($"Enabling condition: {instance.name}");
        GameplayManager.LoadingFinished += new UnityAction(instance.Enable);
      }
    }
  }
}
