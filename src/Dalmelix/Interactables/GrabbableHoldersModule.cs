/*
 * Tracks the holders that fasten a grabbable into its slot and turns their individual events into
 * events for the whole part. Setup has to run before BindHolders, because binding attaches the
 * filter Setup builds and reads the Owner it stores. BindHolders first unsubscribes from and
 * clears the old holders, so rebinding never leaves duplicate handlers. The queries report whether
 * all holders are mounted, all are demounted, any is mounted, and the mean quality; all but the
 * progress query return false while the owner sits outside a slot.
 */
using System.Collections.Generic;
using Dalmelix.Managers;
using Dalmelix.Saving;
using Dalmelix.UI.Interaction;
using Dalmelix.Vehicles;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    public class GrabbableHoldersModule : MonoBehaviour
    {
        public List<IHolder> Holders { get; set; } = new();

        [SerializeField] private MELRALIX.Audio.AudioReference _mountAudio;

        private bool _initialized;
        private IHolderStateFilter _holdersFilter;

        public Grabbable Owner { get; private set; }

        /// <summary>
        /// Outside a slot the part is always free. Inside a slot it is free only when every holder
        /// is demounted, and with no holders bound that check also passes.
        /// </summary>
        public bool CanBeGrabbed => Owner.IsInsideSlot == false || IsDemounted();

        public event UnityAction OnMounted;
        public event UnityAction OnDemounted;
        public event UnityAction OnMountStateChanged;

        #region Initialization

        public void Setup(Grabbable grabbable)
        {
            // Setup runs only once. Later calls, even with a different grabbable, keep the first
            // owner and filter.
            if (_initialized)
                return;

            Owner = grabbable;
            _holdersFilter = GrabbableHoldersStateFiltersBuilder.Build(grabbable);

            _initialized = true;
        }

        public void OnCarPossessed(bool isPossessed)
        {
            // Possessing the car turns holder triggers off, and releasing it turns them back on.
            foreach (IHolder holder in Holders)
                holder.SetTriggerState(!isPossessed);
        }

        public void BindHolders(List<IHolder> holders)
        {
            // Remove events
            foreach (IHolder holder in Holders)
            {
                holder.RemoveFilter(_holdersFilter);
                holder.Mounted -= OnHolderMounted;
                holder.Demounted -= OnHolderDemounted;
                holder.Moved -= OnHolderMoved;
            }

            Holders.Clear();

            if (holders == null)
                return;

            Holders.AddRange(holders);

            foreach (IHolder holder in Holders)
            {
                holder.AddFilter(_holdersFilter);
                
                // While the game is loading, holder Setup is skipped. Otherwise each holder gets 0
                // if the owner has been grabbed and 1 if it has not.
                if (!GameplayManager.IsLoading)
                {
                    holder.Setup(Owner.WasGrabbed? 0f:1f);
                }
                holder.Mounted += OnHolderMounted;
                holder.Demounted += OnHolderDemounted;
                holder.Moved += OnHolderMoved;
            }
        }

        #endregion

        #region Queries

        /// <summary>
        /// Inside a slot with no holders bound, the loop never runs and the part counts as mounted.
        /// </summary>
        public virtual bool IsMounted()
        {
            if (Owner.IsInsideSlot == false)
                return false;
            
            foreach (IHolder holder in Holders)
            {
                if (holder.IsMounted == false)
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// Like IsMounted, an empty holder list inside a slot returns true, so with no holders the
        /// part reads as both mounted and demounted.
        /// </summary>
        public bool IsDemounted()
        {
            if (Owner.IsInsideSlot == false)
                return false;

            foreach (IHolder holder in Holders)
            {
                if (holder.IsDemounted == false)
                    return false;
            }
            
            return true;
        }

        public virtual bool IsAnyHolderMounted()
        {
            if (Owner.IsInsideSlot == false)
                return false;

            // Having no holders counts as mounted here, the opposite of the loop's false result
            // when no holder is mounted.
            if (Holders.Count == 0)
                return true;
            
            foreach (IHolder holder in Holders)
            {
                if (holder.IsMounted)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the average holder Quality with no slot check; for example, qualities 1, 0.5 and
        /// 0 give 0.5. With no holders it returns 1.
        /// </summary>
        public virtual float GetMountProgress()
        {
            if (Holders.Count == 0)
                return 1f;

            MeanCounter<float> counter = new MeanCounter<float>();

            foreach (IHolder holder in Holders)
                counter.Add(holder.Quality);

            return counter.Mean;
        }
        
        #endregion

        public void HighlightHolders()
        {
            foreach (IHolder holder in Holders)
            {
                // Only holders that are not fully demounted blink.
                if(holder.IsDemounted == false)
                    holder.BlinkBlocking();
            }
        }

        #region Event Handlers

        private void OnHolderMounted()
        {
            // Each holder mount re-checks the whole set, so OnMounted fires only once every holder
            // is mounted. The sound also needs Owner.WasGrabbed.
            if (IsMounted())
            {
                OnMounted?.Invoke();
                if (Owner.WasGrabbed)
                    _mountAudio.Play(transform.position);
            }
        }

        private void OnHolderDemounted()
        {
            if (IsDemounted())
                OnDemounted?.Invoke();
        }

        private void OnHolderMoved(float amount)
        {
            // The moved amount is ignored; any holder movement raises OnMountStateChanged.
            OnMountStateChanged?.Invoke();
        }

        #endregion
    }



}
