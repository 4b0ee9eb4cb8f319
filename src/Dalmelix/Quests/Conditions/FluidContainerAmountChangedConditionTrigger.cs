/*
 * Meets the condition when a fluid container's amount reaches m_TargetAmount. It watches either a
 * container set in the inspector (Default mode) or one found on the car by m_CarFluid (Car mode),
 * and both paths end in the same OnAmountChanged handler.
 */
namespace Dalmelix.Quests.Conditions
{
  using Dalmelix.Interactables;
  using Dalmelix.Vehicles;
  using UnityEngine;
  using UnityEngine.Events;

  [AddComponentMenu("Quest Conditions/Fluid Container Amount Changed")]
  public class FluidContainerAmountChangedConditionTrigger : BaseCarConditionTrigger
  {
    [SerializeField]
    private Mode m_Mode;
    [SerializeField]
    private FillMode m_FillMode;
    [SerializeField]
    protected FluidContainerBehaviour m_Container;
    [SerializeField]
    private CarFluidIdentifier m_CarFluid;
    [SerializeField]
    protected float m_TargetAmount;

    private CarFluidContainer m_CarFluidContainer;

    public override void OnTriggerEnabled()
    {
      // Car mode hands over to the base car trigger and does no subscription here; OnCarSetup does
      // the subscribing.
      if (m_Mode == Mode.Car)
      {
        base.OnTriggerEnabled();
        return;
      }

      if (m_Container != null)
      {
        m_Container.OnAmountChanged += OnContainerAmountChanged;
      }
      else
      {
        Debug.LogWarning($"Car not found on scene, betted complete condition than live it like that: {this.gameObject.name}");
        // In Default mode, an unassigned container meets the condition immediately, after logging
        // a warning.
        OnConditionMeet();
      }
    }

    public override void OnTriggerDisabled()
    {
      if (m_Container != null)
      {
        m_Container.OnAmountChanged -= OnContainerAmountChanged;
      }

      // In Car mode the container is found again in OnCarSetup, so only that reference is cleared.
      if (m_Mode == Mode.Car)
      {
        m_Container = null;
      }
    }

    protected override void OnCarSetup()
    {
      var structure = Car.GetModule<ICarStructureModule>();
      if (structure.TryGetFluid(m_CarFluid, out m_CarFluidContainer))
      {
        // The cast yields null if the car's container is some other type, and then nothing is
        // subscribed.
        m_Container = m_CarFluidContainer.Container as FluidContainerBehaviour;

        if (m_Container != null)
        {
          m_Container.OnAmountChanged += OnContainerAmountChanged;
        }
      }
    }

    private void OnContainerAmountChanged()
    {
      switch (m_FillMode)
      {
        // Both comparisons are inclusive: with a target of 5, an amount of 5 meets in Greater and
        // in Lower mode, while 6 meets only in Greater.
        case FillMode.Greater:
          if (m_Container.Amount >= m_TargetAmount)
          {
            OnConditionMeet();
          }
          break;
        case FillMode.Lower:
          if (m_Container.Amount <= m_TargetAmount)
          {
            OnConditionMeet();
          }
          break;
      }
    }

    private enum Mode
    {
      Default,
      Car
    }

    private enum FillMode
    {
      Greater, Lower,
    }
  }
}
