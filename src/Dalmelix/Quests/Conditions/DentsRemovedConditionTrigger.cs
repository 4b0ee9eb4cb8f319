/*
 * Completes the stage once the car body's filled-dents amount reaches m_Percent, rechecking on
 * each DentsFilled update from the body module.
 */
namespace Dalmelix.Quests.Conditions
{
  using UnityEngine;
  using Dalmelix.Vehicles;

  [AddComponentMenu("Quest Conditions/Dents Removed")]
  public class DentsRemovedConditionTrigger : BaseCarConditionTrigger
  {
    [SerializeField]
    private float m_Percent = 0f;

    private ICarBodyModule m_BodyModule;

    public override void OnTriggerDisabled()
    {
      if (m_BodyModule != null)
      {
        m_BodyModule.UnregisterUpdate(PaintableProperty.DentsFilled, ValidateState);
      }
      m_BodyModule = null;
    }

    /// <summary>
    /// Setup only registers the callback; a car with no dents left is judged on the next
    /// DentsFilled update, not here.
    /// </summary>
    protected override void OnCarSetup()
    {
      m_BodyModule = Car.GetModule<ICarBodyModule>();
      m_BodyModule.RegisterUpdate(PaintableProperty.DentsFilled, ValidateState);
    }

    private void ValidateState()
    {
      if (m_BodyModule.CalculateNormalizedAmount(PaintableProperty.DentsFilled) >= m_Percent)
      {
        OnConditionMeet();
      }
    }
  }
}
