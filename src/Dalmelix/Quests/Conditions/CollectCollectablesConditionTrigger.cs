/*
 * Completes the stage when the local player holds a container tool that accepts the configured
 * item and that container's Count reaches _amount. Grab and drop events from the player's holding
 * module decide which container is watched. Each collection into it triggers a progress refresh
 * and a recheck.
 */
namespace Dalmelix.Quests.Conditions
{
  using UnityEngine;
  using Dalmelix.Player;
  using Dalmelix.Interactables;
  using PolymindGames;
  using ScriptableObjectArchitecture;
  using PolymindGames.InventorySystem;

  [AddComponentMenu("Quest Conditions/Collect Collectables")]
  public class CollectCollectablesConditionTrigger : BaseQuestConditionTrigger
  {
    public override void OnTriggerEnabled()
    {
      _localPlayer = Player.LocalPlayer;
      _localPlayer.GetModule<IHoldingModule>(out _holdingModule);
      _holdingModule.OnGrab += OnHoldableGrab;
      _holdingModule.OnDrop += OnHoldableDrop;

      // A container already in hand when the trigger is enabled produces no grab event, so it is
      // handled as if just grabbed.
      if (_holdingModule.IsHolding)
      {
        OnHoldableGrab(_holdingModule.Holding);
      }
    }

    public override void OnTriggerDisabled()
    {
      if (_holdingModule != null)
      {
        _holdingModule.OnGrab -= OnHoldableGrab;
        _holdingModule.OnDrop -= OnHoldableDrop;
      }

      if (_container != null)
      {
        _container.Collected.RemoveListener(OnCollected);
      }
      
      _container = null;
      _localPlayer = null;
      _holdingModule = null;
    }

    private void OnHoldableGrab(IHoldable holdable)
    {
      // Other holdables, and containers that reject _item's definition, are ignored.
      if (holdable is ContainerTool container && container.IsValid(_item.Def))
      {
        _container = container;
        _container.Collected.AddListener(OnCollected);
        RequestProgressUpdate();
        CheckState();
      }
    }

    /// <summary>
    /// Completed is the held container's Count, so dropping the container shows zero again; with
    /// _amount at 5 and 3 collected, progress reads 3 of 5.
    /// </summary>
    public override void UpdateStageProgress(ref StageProgress progress)
    {
      progress.Total += _amount.Value;
      progress.Completed += _container != null ? _container.Count : 0;
    }

    private void OnHoldableDrop()
    {
      if (_container != null)
      {
        _container.Collected.RemoveListener(OnCollected);
      }

      // Dropping forgets the container, and items collected so far stop counting until it is
      // grabbed again.
      _container = null;
      RequestProgressUpdate();
    }
    
    private void OnCollected(Collectable collectable)
    {
      RequestProgressUpdate();
      CheckState();
    }

    private void CheckState()
    {
      if (_container == null)
      {
        return;
      }

      if (_container.Count >= _amount)
      {
        OnConditionMeet();
      }
    }

    [SerializeField]
    [DataReferenceDetails(HasLabel = true, HasIcon = true)]
    private DataIdReference<ItemDefinition> _item;

    [SerializeField]
    private IntVariable _amount;

    private Player _localPlayer;
    private IHoldingModule _holdingModule;
    private ContainerTool _container;
  }
}
