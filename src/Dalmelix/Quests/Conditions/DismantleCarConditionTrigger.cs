/*
 * Runs a dismantling task on a car. Setup records the car's removable occupied slots and all
 * attached parts, then shows the dismantle UI. When the UI's timer callback fires, the trigger
 * stores a money reward based on how much was removed and meets the condition. Attach and detach
 * events on the recorded slots recompute progress.
 */
namespace Dalmelix.Quests.Conditions
{
  using System.Collections.Generic;
  using System.Linq;
  using Dalmelix.UI;
  using UnityEngine;
  using Dalmelix.Vehicles;
  using UnityEngine.Events;

  [AddComponentMenu("Quest Conditions/Dismantle Car Condition")]
  public class DismantleCarConditionTrigger : BaseCarConditionTrigger
  {
    [SerializeField]
    private DismantleQuestConfig _config;
    
    [SerializeField]
    private bool _destroyCarPartsOnCarDestroy = true;

    private ICarStructureModule _structureModule;
    private readonly List<CarPartBehaviour> _parts = new();
    private List<CarPartSlot> _slots;
    private float _progress;

    protected override void OnCarSetup()
    {
      Car.GetModule<ICarStructureModule>(out _structureModule);
      _slots = new(_structureModule.Slots.Count());
      foreach (var slot in _structureModule.Slots)
      {
        if (slot.IsOccupied)
        {
          // Only external, demountable parts count toward progress, but every occupied slot's part
          // goes into _parts for cleanup.
          if (!slot.IsInternalSlot && slot.CarPart.IsDemountable)
          {
            _slots.Add(slot);
          }
          _parts.Add(slot.CarPart);
        }
      }

      foreach (var slot in _slots)
      {
        slot.OnPartDetached += ValidateProgress;
        slot.OnPartAttached += ValidateProgress;
      }

      if (_destroyCarPartsOnCarDestroy)
      {
        Car.BeforeRemoved += OnBeforeCarRemoved;
      }

      DismantleUI.Show(_config, OnTimerCompleted);
    }

    private void OnBeforeCarRemoved()
    {
      Car.BeforeRemoved -= OnBeforeCarRemoved;
      // Parts left detached from the car are destroyed along with it.
      foreach (var part in _parts)
      {
        if (!part.IsCarAttached)
        {
          Destroy(part.gameObject);
        }
      }
    }

    public override void OnTriggerDisabled()
    {
      if (_slots != null)
      {
        foreach (var slot in _slots)
        {
          slot.OnPartDetached -= ValidateProgress;
          slot.OnPartAttached -= ValidateProgress;
        }
      }

      DismantleUI.Hide();
    }

    private void ValidateProgress(CarPartBehaviour part)
    {
      int count = 0;
      int emptyAmount = 0;
      foreach (var slot in _slots)
      {
        if (!slot.IsInternalSlot)
        {
          count++;
          if (!slot.IsOccupied)
          {
            emptyAmount++;
          }
        }
      }

      // With 6 of 10 recorded slots empty the ratio is 0.6; with ProgressToComplete at 0.9 this
      // becomes 0.667, so removing 90% counts as full.
      _progress = Mathf.Clamp01((float)emptyAmount / (float)count);
      _progress = Mathf.InverseLerp(0f, _config.ProgressToComplete, _progress);
      DismantleUI.UpdateProgress(_progress);
    }

    private int GetMoneyReward()
    {
      // Stages are scanned from the last one, returning the first whose Progress is reached; with
      // stages (0.5, 100) and (1, 300) and progress 0.667, the reward is 100.
      for (int i = _config.Stages.Count - 1; i >= 0; i--)
      {
        var stage = _config.Stages[i];
        if (_progress >= stage.Progress)
        {
          return stage.Money;
        }
      }
      return 0;
    }

    private void OnTimerCompleted()
    {
      if (IsConditionMeet)
      {
        return;
      }

      QuestsManager.SetQuestAdditionalData(Condition, "additional_money", GetMoneyReward());
      
      OnConditionMeet();
    }
  }
}
