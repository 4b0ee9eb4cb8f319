/*
 * Owns the character's currently held object. Grab first drops any previous object, then blocks
 * other modules and raises OnGrab. It then starts a coroutine that parents the object under
 * m_Root, calls its OnGrab and eases it to the root's origin. Finally it pushes the holding input
 * context and raises a bus event. Drop undoes these steps, and LoadState re-grabs a saved object
 * when object state loads.
 */
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.MovementSystem;
using UnityEngine;
using UnityEngine.Events;
using Dalmelix.Interactables;
using Dalmelix.Managers;

namespace Dalmelix.Player
{
    public class HoldingModule : CharacterBehaviour, IHoldingModule
    {
        [SerializeField] private Transform m_Root;

        [Header("Input")]
        [SerializeField] private InputContextGroup m_HoldingContext;

        [Header("Data")]
        [SerializeField] private float m_LerpMultiplier = 3f;
        
        public bool IsEnabled { get; private set; } = true;

        public event UnityAction<IHoldable> OnGrab;
        public event UnityAction OnDrop;

        public bool IsHolding => Holding != null;
        public IHoldable Holding { get; private set; }

        private IEventBus _eventBus;
        private IModulesBlockHandler modulesBlocker;

        public bool Grab(IHoldable holdable)
        {
            if (holdable == null) return false;
            // If the held object refuses to drop, the new grab fails and the old object stays
            // held.
            if (IsHolding && Drop() == false) return false;

            Holding = holdable;
            modulesBlocker.BlockModules(true, this, GetModule<IGrabbingHandler>());

            OnGrab?.Invoke(Holding);
            // StartCoroutine runs the enumerator up to its first yield at once, so the object is
            // parented and notified before the input context is pushed.
            StartCoroutine(LerpHoldableEnumerator());
            InputManager.PushContext(m_HoldingContext);
            _eventBus.Rise(new GrabHoldableEvent(Holding));

            return true;
        }

        public bool Drop()
        {
            // Holding nothing counts as a successful drop, which lets Grab proceed.
            if (Holding == null) return true;
            if (Holding.CanBeDropped() == false) return false;

            // Stops the easing coroutine so it no longer moves the object after release.
            StopAllCoroutines();
            modulesBlocker.BlockModules(false, this, GetModule<IGrabbingHandler>());

            Holding.transform.SetParent(null, true);
            Holding.OnStopGrab();

            // Kept so the bus event still names the object after Holding is cleared.
            var dropped = Holding;
            Holding = null;
            if (TryGetComponent<ChildOfLookHandler>(out var lookHandler))
            {
                lookHandler.ResetOffset();
            }

            InputManager.PopContext(m_HoldingContext);
            OnDrop?.Invoke();

            _eventBus.Rise(new DropHoldableEvent(dropped));
            return true;
        }

        private System.Collections.IEnumerator LerpHoldableEnumerator()
        {
            var holdingOverridder = GetComponent<ChildOfLookHandler>();

            if (Holding.gameObject.TryGetComponent<HoldablePositionOverrider>(out var overrider))
            {
                holdingOverridder.OverrideOffset(overrider.PositionOffset, overrider.RotationOffset);
                holdingOverridder.UpdatePosition();
            }

            var holdingTransform = Holding.transform;
            holdingTransform.SetParent(m_Root, true);
            Holding.OnGrab(this);

            float progress = 0f;
            while (progress < 1f)
            {
                // With the multiplier at 3, progress reaches 1 after about a third of a second.
                // Each frame also lerps from the current pose, so the object closes in faster than
                // a linear path would.
                progress += Time.deltaTime * m_LerpMultiplier;
                progress = Mathf.Clamp01(progress);

                holdingTransform.localPosition = Vector3.Lerp(holdingTransform.localPosition, Vector3.zero, progress);
                holdingTransform.localRotation = Quaternion.Lerp(holdingTransform.localRotation, Quaternion.identity, progress);

                yield return null;
            }

            holdingTransform.Reset();
        }

        protected override void OnBehaviourEnabled()
        {
            base.OnBehaviourEnabled();

            GameplayManager.GetManager(out _eventBus);

            GetModule(out modulesBlocker);
            // Removing the handler first keeps a repeated enable from subscribing it twice.
            modulesBlocker.onBlockModule -= OnBlockModule;
            modulesBlocker.onBlockModule += OnBlockModule;
        }

        private void OnBlockModule(bool value, ICharacterModule[] exceptions)
        {
            foreach (var exception in exceptions)
            {
                // A block that exempts any holding module leaves IsEnabled as it is.
                if (exception is IHoldingModule) return;
            }

            IsEnabled = !value;
        }

        // Load Game
        public void LoadState(long holdableRef)
        {
            if (holdableRef > 0)
            {
                // The saved reference is resolved when object state loads. A GameObject carrying a
                // Holdable goes through HandleInteraction, so the normal grab path runs.
                GameplayManager.LoadingObjectsState += () =>
                {
                    if (ES3Internal.ES3ReferenceMgrBase.Current.Get(holdableRef, false) is GameObject obj)
                    {
                        if (obj != null &&
                            obj.TryGetComponent<IHoldable>(out var holdable) &&
                            holdable is Holdable holdableSurrogate)
                        {
                            holdableSurrogate.HandleInteraction(Character);
                        }
                    }
                };
            }
        }
    }
}
