/*
 * Base class for holdable workshop tools. It passes grab and release on to the OnGrabbed and
 * OnGrabbedStopped hooks after the base handling runs. While interactions are locked, it adds its
 * own filter to the character's interaction handler and removes it on unlock. The base lock and
 * unlock run only when _disableGrabbing is set.
 */
using Dalmelix.Player;
using Dalmelix.UI.Interaction;
using Dalmelix.Vehicles;
using PolymindGames.InventorySystem;
using UnityEngine;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// Every tool brings an ItemIdentifier and a Rigidbody along with it.
    /// </summary>
    [RequireComponent(typeof(ItemIdentifier), typeof(Rigidbody))]
    public abstract class WorkshopTool : Holdable, IToolInteractionDisplayInfo
    {
        [Header("Interactions Controll")] [SerializeField]
        protected bool _disableGrabbing = true;
        [SerializeField] private PolymindGames.InteractionsFilter _interactionFilter = new();
        
        public virtual string InteractTitle => Title;
        public virtual Sprite InteractIcon => Icon;
        
        public override void OnGrab(IHoldingModule holder)
        {
            base.OnGrab(holder);
            OnGrabbed(holder);
        }

        public override void OnStopGrab()
        {
            base.OnStopGrab();
            OnGrabbedStopped();
        }

        protected virtual void OnGrabbed(IHoldingModule holder){}

        protected virtual void OnGrabbedStopped(){}
        

        protected override void LockInteractions()
        {
            // When _disableGrabbing is false, the base lock is skipped, but the interaction filter
            // is still added.
            if (this._disableGrabbing)
                base.LockInteractions();
            // Add interactions locks
            Character.GetModule<PolymindGames.IInteractionHandler>().AddInteractionFilter(_interactionFilter);
        }

        protected override void UnlockInteractions()
        {
            // This mirrors LockInteractions, so the base unlock runs only if the base lock did.
            if (this._disableGrabbing)
                base.UnlockInteractions();
            // Remove interactions locks
            Character.GetModule<PolymindGames.IInteractionHandler>().RemoveInteractionFilter(_interactionFilter);
        }
    }
}
