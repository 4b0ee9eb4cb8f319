/*
 * Completes a quest stage when every configured car slot reaches the chosen state: holding a
 * mounted part in Occupied mode, or empty in Empty mode. One CarSlotStateTracker per identifier
 * follows the car's structure module, the matching slot and the part in it, and re-raises their
 * changes as its own events. The trigger answers each event by refreshing quest marks and
 * rechecking all trackers. Progress is one unit per tracker. Trackers are built in OnCarSetup and
 * released in OnTriggerDisabled.
 */
namespace Dalmelix.Quests.Conditions
{
  using System;
  using System.Collections.Generic;
  using UnityEngine;
  using Dalmelix.Vehicles;
  using UnityEngine.Events;
  using System.Linq;

  [AddComponentMenu("Quest Conditions/Car Slots [Occupied-Empty]")]
  public class CarSlotsConditionTrigger : BaseCarConditionTrigger
  {
    [SerializeField]
    private List<CarSlotIdentifier> m_Identifiers = new();

    [SerializeField]
    private CarSlotConditionMode m_Mode;
    
    private readonly List<CarSlotStateTracker> m_Trackers = new();

    /// <summary>
    /// Handlers are attached only after each tracker is constructed, so a slot the tracker finds
    /// during construction raises its events before anything listens.
    /// </summary>
    protected override void OnCarSetup()
    {
      foreach (var id in m_Identifiers)
      {
        var tracker = new CarSlotStateTracker(Car, id, m_Mode);
        tracker.SlotRegistered += OnSlotRegistered;
        tracker.SlotUnregistered += OnSlotUnregistered;
        tracker.PartAttached += OnPartAttached;
        tracker.PartDetached += OnPartDetached;
        tracker.PartMountChanged += OnPartMountChanged;

        m_Trackers.Add(tracker);
      }
      
      // Covers slots found during construction, whose registration events reached no handler.
      UpdateSlotsQuestMark();

      // The first full check is scheduled through InvokeNextFrame instead of running here.
      this.InvokeNextFrame(ValidateState);
    }
    
    /// <summary>
    /// Each tracker adds one to Total and, if complete, one to Completed; three identifiers with
    /// two satisfied slots give 2 of 3.
    /// </summary>
    public override void UpdateStageProgress(ref StageProgress progress)
    {
      progress.Total += m_Trackers.Count;
      progress.Completed += m_Trackers.Count(x => x.IsCompleted());
    }
    
    public override void OnTriggerDisabled()
    {
      foreach (var tracker in m_Trackers)
      {
        tracker.Clear();
      }
      m_Trackers.Clear();
    }
    
    /// <summary>
    /// Does nothing once the condition is met. Otherwise the first incomplete tracker asks for a
    /// progress refresh and ends the check. The condition is met only when no tracker is
    /// incomplete, which includes an empty list.
    /// </summary>
    private void ValidateState()
    {
      if (IsConditionMeet)
      {
        return;
      }
      
      foreach (var tracker in m_Trackers)
      {
        if (!tracker.IsCompleted())
        {
          RequestProgressUpdate();
          return;
        }
      }

      OnConditionMeet();
    }

    private void OnSlotRegistered(CarPartSlot slot)
    {
      UpdateSlotsQuestMark();
      ValidateState();
    }
    
    private void UpdateSlotsQuestMark()
    {
      foreach (var tracker in m_Trackers)
      {
        if (tracker.Slot == null)
        {
          continue;
        }
        
        var slot = tracker.Slot;
        // In Empty mode the part in the slot has to come off, so the part is marked; once the slot
        // is empty, the slot's mark is cleared.
        if (m_Mode == CarSlotConditionMode.Empty)
        {
          if (slot.IsOccupied)
          {
            MarkAsQuestItem(slot.CarPart);
          }
          else
          {
            ClearMarkedItem(slot);
          }
        }
        else
        {
          // In Occupied mode an empty slot is marked as needing a part, and the mark goes once
          // something sits in it.
          if (!slot.IsOccupied)
            MarkAsQuestItem(slot);
          else
            ClearMarkedItem(slot);
        }
      }
    }
    
    private void OnSlotUnregistered(CarPartSlot slot)
    {
      ClearMarkedItem(slot);
      ValidateState();
    }
    
    private void OnPartAttached(CarPartBehaviour carPart)
    {
      UpdateSlotsQuestMark();
      ValidateState();
    }

    private void OnPartDetached(CarPartBehaviour carPart)
    {
      // A detached part may still carry the mark set while it sat in the slot, and
      // UpdateSlotsQuestMark clears only the slot's mark, not the part's.
      if (m_Mode == CarSlotConditionMode.Empty)
      {
        ClearMarkedItem(carPart);
      }
      UpdateSlotsQuestMark();
      ValidateState();
    }

    /// <summary>
    /// Mount state matters only for Occupied completion, so marks are left alone and only the
    /// condition is rechecked.
    /// </summary>
    private void OnPartMountChanged(CarPartBehaviour carPart)
    {
      ValidateState();
    }
  }
  
  internal class CarSlotStateTracker
  {
    public CarPartSlot Slot { get; private set; }
    public CarPartBehaviour CarPart { get; private set; }

    public event UnityAction<CarPartSlot> SlotRegistered;
    public event UnityAction<CarPartSlot> SlotUnregistered;
    public event UnityAction<CarPartBehaviour> PartAttached;
    public event UnityAction<CarPartBehaviour> PartDetached;
    public event UnityAction<CarPartBehaviour> PartMountChanged;

    private readonly Car _car;
    private readonly CarSlotConditionMode _mode;
    private readonly CarSlotIdentifier _identifier;
    private readonly ICarStructureModule _structureModule;
    
    public CarSlotStateTracker(Car car, CarSlotIdentifier identifier, CarSlotConditionMode mode)
    {
      _car = car;
      _mode = mode;
      _identifier = identifier;
      
      _car.GetModule(out _structureModule);
      
      _structureModule.OnSlotRegistered += OnSlotRegistered;
      _structureModule.OnSlotUnregistered += OnSlotUnregistered;
      
      // A slot registered before this tracker existed raises no OnSlotRegistered for it, so it is
      // looked up and handled directly.
      if (_structureModule.TryGetSlot(_identifier, out var slot))
      {
        OnSlotRegistered(slot);
      }
    }

    /// <summary>
    /// A slot that isn't registered counts as incomplete in both modes. Occupied also needs the
    /// part to have at least one holder mounted. Any other mode is never complete.
    /// </summary>
    public bool IsCompleted()
    {
      return _mode switch
      {
        CarSlotConditionMode.Occupied => Slot != null && Slot.IsOccupied && Slot.CarPart.HoldersModule.IsAnyHolderMounted(),
        CarSlotConditionMode.Empty => Slot != null && !Slot.IsOccupied,
        _ => false
      };
    }
    
    private void OnSlotRegistered(CarPartSlot slot)
    {
      if (slot.Identifier == _identifier)
      {
        Slot = slot;
        Slot.OnPartAttached += OnPartAttached;
        Slot.OnPartDetached += OnPartDetached;

        // if was created later
        if (Slot.IsOccupied)
        {
          OnPartAttached(Slot.CarPart);
        }
        
        // For a slot that is already occupied, PartAttached is raised before SlotRegistered.
        SlotRegistered?.Invoke(slot);
      }
    }

    private void OnSlotUnregistered(CarPartSlot slot)
    {
      if (slot == Slot)
      {
        Slot.OnPartAttached -= OnPartAttached;
        Slot.OnPartDetached -= OnPartDetached;
        Slot = null;
        
        if (CarPart)
        {
          CarPart.HoldersModule.OnMountStateChanged -= CarPartMountStateChanged;
          CarPart = null;
        }
        
        SlotUnregistered?.Invoke(slot);
      }
    }

    private void OnPartAttached(CarPartBehaviour carPart)
    {
      // The mount listener moves from the previous part to the new one, so only the current part's
      // mount changes are forwarded.
      if (CarPart != null)
      {
        CarPart.HoldersModule.OnMountStateChanged -= CarPartMountStateChanged;
      }
      CarPart = carPart;
      CarPart.HoldersModule.OnMountStateChanged += CarPartMountStateChanged;
      PartAttached?.Invoke(carPart);
    }

    private void OnPartDetached(CarPartBehaviour carPart)
    {
      if (CarPart != null)
      {
        CarPart.HoldersModule.OnMountStateChanged -= CarPartMountStateChanged;
      }
      CarPart = null;
      PartDetached?.Invoke(carPart);
    }

    private void CarPartMountStateChanged()
    {
      PartMountChanged?.Invoke(CarPart);
    }
    
    public void Clear()
    {
      if (Slot != null)
      {
        Slot.OnPartAttached -= OnPartAttached;
        Slot.OnPartDetached -= OnPartDetached;
      }

      if (_structureModule != null)
      {
        _structureModule.OnSlotRegistered -= OnSlotRegistered;
        _structureModule.OnSlotUnregistered -= OnSlotUnregistered;
      }

      if (CarPart != null)
      {
        CarPart.HoldersModule.OnMountStateChanged -= CarPartMountStateChanged;
      }
      
      SlotRegistered = null;
      SlotUnregistered = null;
      PartAttached = null;
      PartDetached = null;
      PartMountChanged = null;
    }
  }
}
