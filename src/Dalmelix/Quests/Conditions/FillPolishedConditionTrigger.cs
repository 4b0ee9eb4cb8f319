/*
 * Meets the condition once the car body's FillPolish amount reaches m_Percent, checking each time
 * the body module reports a FillPolish update.
 */
namespace Dalmelix.Quests.Conditions
{
  using Dalmelix.Extensions;
  using Dalmelix.Vehicles;
  using UnityEngine;
  using UnityEngine.Events;

  [AddComponentMenu("Quest Conditions/Fill Polished")]
  public class FillPolishedConditionTrigger : BaseCarConditionTrigger
  {
    [SerializeField]
    private float m_Percent;

    private ICarBodyModule m_BodyModule;

    /// <summary>
    /// Unregisters the ValidateState callback and drops the module so that OnCarSetup can register
    /// again.
    /// </summary>
    public override void OnTriggerDisabled()
    {
      if (m_BodyModule != null)
      {
        m_BodyModule.UnregisterUpdate(PaintableProperty.FillPolish, new UnityAction(ValidateState));
      }

      m_BodyModule = null;
    }

    protected override void OnCarSetup()
    {
      m_BodyModule = Car.GetModule<ICarBodyModule>();
      m_BodyModule.RegisterUpdate(PaintableProperty.FillPolish, new UnityAction(ValidateState));
    }

    private void ValidateState()
    {
      // The comparison is inclusive: with m_Percent 0.8, an amount of 0.8 meets and 0.79 does not.
      if (m_BodyModule.CalculateNormalizedAmount(PaintableProperty.FillPolish) >= m_Percent)
      {
        OnConditionMeet();
      }
    }
  }
}
