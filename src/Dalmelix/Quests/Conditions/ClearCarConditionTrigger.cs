/*
 * Completes the stage once the car body's cleaned-dirt amount reaches m_Percent, rechecking on
 * each DirtCleaned update from the body module.
 */
namespace Dalmelix.Quests.Conditions
{
  using UnityEngine;
  using Dalmelix.Vehicles;

  [AddComponentMenu("Quest Conditions/Clear Car")]
  public class ClearCarConditionTrigger : BaseCarConditionTrigger
  {
    [SerializeField]
    private float m_Percent = 0f;

    private ICarBodyModule m_BodyModule;

    public override void OnTriggerDisabled()
    {
      if (m_BodyModule != null)
      {
        m_BodyModule.UnregisterUpdate(PaintableProperty.DirtCleaned, ValidateState);
      }
      m_BodyModule = null;
    }

    /// <summary>
    /// Setup only registers the callback; an already clean car is judged on the next DirtCleaned
    /// update, not here.
    /// </summary>
    protected override void OnCarSetup()
    {
      m_BodyModule = Car.GetModule<ICarBodyModule>();
      m_BodyModule.RegisterUpdate(PaintableProperty.DirtCleaned, ValidateState);
    }

    private void ValidateState()
    {
      if (m_BodyModule.CalculateNormalizedAmount(PaintableProperty.DirtCleaned) >= m_Percent)
      {
        OnConditionMeet();
      }
    }
  }
}
