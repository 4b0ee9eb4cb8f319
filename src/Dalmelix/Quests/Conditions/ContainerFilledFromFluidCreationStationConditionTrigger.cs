/*
 * Completes the stage as soon as the amount changes in a fluid container tool sitting in the
 * station's output slot. Insert and remove events from that slot pick up or drop the container
 * whose OnAmountChanged is watched.
 */
namespace Dalmelix.Quests.Conditions
{
  using UnityEngine;
  using Dalmelix.Interactables;

  [AddComponentMenu("Quest Conditions/Fluid Container Filled from Fluid Creation Station")]
  public class ContainerFilledFromFluidCreationStationConditionTrigger : BaseQuestConditionTrigger
  {
    public override void OnTriggerEnabled()
    {
      _fluidCreatingStation.OutputContainerSlot.HoldableInserted += OnHoldableInserted;
      _fluidCreatingStation.OutputContainerSlot.HoldableRemoved += OnHoldableRemoved;
    }

    public override void OnTriggerDisabled()
    {
      if (_fluidCreatingStation)
      {
        _fluidCreatingStation.OutputContainerSlot.HoldableInserted -= OnHoldableInserted;
        _fluidCreatingStation.OutputContainerSlot.HoldableRemoved -= OnHoldableRemoved;
      }

      // The amount listener on a container still in the slot is removed as well.
      if (_fluidContainer)
      {
        _fluidContainer.Container.OnAmountChanged -= OnContainerAmountChanged;
      }
      _fluidContainer = null;
    }

    private void OnHoldableInserted()
    {
      // Anything inserted that isn't a FluidContainerTool is ignored.
      if (_fluidCreatingStation.OutputContainerSlot.Holdable is FluidContainerTool fluidContainerTool)
      {
        _fluidContainer = fluidContainerTool;
        _fluidContainer.Container.OnAmountChanged += OnContainerAmountChanged;
      }
    }
    
    private void OnHoldableRemoved()
    {
      if (_fluidContainer != null)
      {
        _fluidContainer.Container.OnAmountChanged -= OnContainerAmountChanged;
      }
      _fluidContainer = null;
    }
    
    /// <summary>
    /// Any change in amount counts, whatever its direction or size.
    /// </summary>
    private void OnContainerAmountChanged()
    {
      OnConditionMeet();
    }
    
    [SerializeField]
    private FluidCreatingStation _fluidCreatingStation;

    private FluidContainerTool _fluidContainer;
  }
}
