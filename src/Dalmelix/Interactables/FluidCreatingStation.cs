/*
 * Runs a station that turns collected ingredients into a fluid. Items and containers entering
 * _itemsSlot are recorded in a FluidRecipeTracker, which is built from _recipe over the input and
 * output containers. The create interaction starts a timed coroutine that ends in
 * FluidTracker.Create. A second coroutine starts when a vessel is placed in _outputContainerSlot
 * and drains _outputContainer into it every frame. OnContainersAmountChanged closes ingredient
 * input while the input is full or the output holds fluid. Flush clears the tracker. LoadState
 * restores the tracker and resumes an unfinished countdown after loading.
 */
using System.Collections;
using System.Collections.Generic;
using Dalmelix.Managers;
using Dalmelix.Player;
using Dalmelix.UI;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.InventorySystem;
using PolymindGames.UISystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

namespace Dalmelix.Interactables
{
    public class FluidCreatingStation : PourInBehaviour, IInteractable
    {
        /// <summary>
        /// Supplies the tracker, the preparing duration and the resulting fluids; Awake and
        /// LoadState both dereference it.
        /// </summary>
        [SerializeField, FormerlySerializedAs("_recipesSelector")]
        private FluidRecipe _recipe = null;
        /// <summary>
        /// Receives ingredient items and containers; it is deactivated while creating and while the
        /// input is full or the output holds fluid.
        /// </summary>
        [SerializeField] private ContainerToolSlot _itemsSlot = null;
        [SerializeField] private FluidContainerBehaviour _inputContainer = null;
        [SerializeField] private FluidContainerBehaviour _outputContainer = null;
        [SerializeField] private HoldableSlot _outputContainerSlot = null;
        [SerializeField, FormerlySerializedAs("_distillingUI")] private Canvas _creationUI = null;
        [SerializeField, FormerlySerializedAs("_distillingPanel")] private PanelUI _creatingPanel = null;
        [SerializeField] private TimerUI _timer = null;
        [SerializeField] private ParticleSystem _fillingOutputContainerParticles = null;
        
        [SerializeField] private InteractionData _createInteraction = null; 
        [SerializeField] private InteractionData _flushInteraction = null; 
        [SerializeField] private InteractionData _insertInteraction = null;
        /// <summary>
        /// Units moved per second into the vessel in the output slot; at 50 and a 0.02 s frame, 1
        /// unit moves per frame.
        /// </summary>
        [SerializeField] private float _pourOutSpeed = 50f;
        [SerializeField] protected InteractableFilter _filters = new();

        /// <summary>
        /// The single output-filling coroutine, restarted on insertion and stopped on removal.
        /// </summary>
        private Coroutine _pouringRoutine;
        
        /// <summary>
        /// Hovering is suppressed while a creation runs.
        /// </summary>
        public override bool IsHoverable => !IsCreating && base.IsHoverable;
        public bool IsCreating { get; private set; }
        public bool HasCreatedFluid => !_outputContainer.IsEmpty;
        public bool HasInvalidIngredients => FluidTracker.HasInvalidIngredient();
        public bool HasInvalidProportions => FluidTracker.HasInvalidProportions();
        /// <summary>
        /// Ready only with fluid in the input container and a tracker that reports no invalid
        /// ingredient and no invalid proportions.
        /// </summary>
        public bool IsReadyToCraft => !_inputContainer.IsEmpty && !HasInvalidIngredients && !HasInvalidProportions;
        /// <summary>
        /// Counted down by the creation coroutine and clamped at 0.
        /// </summary>
        public float CreateTimeLeft { get; private set; }
        
        public FluidRecipeTracker FluidTracker { get; private set; }

        public float HoldDuration => 0f;
        [SerializeField]
        public UnityEvent OnCreationStarted;
        [SerializeField]
        public UnityEvent OnCreationFinished;
        
        public FluidContainerBehaviour InputContainer => _inputContainer;
        public FluidContainerBehaviour OutputContainer => _outputContainer;
        public HoldableSlot OutputContainerSlot => _outputContainerSlot;

        public event UnityAction<ICharacter> Interacted;
        public event UnityAction InteractionEnabledChanged;
        /// <summary>
        /// These events forward to the serialized UnityEvents, so code subscribers and inspector
        /// listeners share one listener list.
        /// </summary>
        public event UnityAction CreationStarted
        {
            add => OnCreationStarted.AddListener(value);
            remove => OnCreationStarted.RemoveListener(value);
        }

        public event UnityAction CreationFinished
        {
            add => OnCreationFinished.AddListener(value);
            remove => OnCreationFinished.RemoveListener(value);
        }
        
        /// <summary>
        /// Raised with true when output starts flowing into the slotted vessel, and with false when
        /// that stops or the vessel is removed.
        /// </summary>
        public event UnityAction<bool> FillingOutputContainer;

        protected override void Awake()
        {
            base.Awake();

            // Either Awake or LoadState may run first; whichever does builds the tracker, and the
            // other keeps it.
            if (FluidTracker == null)
            {
                FluidTracker = _recipe.GetTracker(_inputContainer, _outputContainer);
            }

            // The creation UI starts hidden; only the creation coroutine shows it.
            _creationUI.enabled = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Each handler added here is removed in OnDisable, pair for pair.
            _itemsSlot.Attached += OnItemAttached;
            _itemsSlot.ContainerInserted += OnContainerInserted;
            _inputContainer.OnAmountChanged += OnContainersAmountChanged;
            _outputContainer.OnAmountChanged += OnContainersAmountChanged;
            _outputContainerSlot.HoldableInserted += OnFluidContainerInserted;
            _outputContainerSlot.HoldableRemoved += OnFluidContainerRemoved;
        }
        
        protected override void OnDisable()
        {
            base.OnDisable();
            _itemsSlot.Attached -= OnItemAttached;
            _itemsSlot.ContainerInserted -= OnContainerInserted;
            _inputContainer.OnAmountChanged -= OnContainersAmountChanged;
            _outputContainer.OnAmountChanged -= OnContainersAmountChanged;
            _outputContainerSlot.HoldableInserted -= OnFluidContainerInserted;
            _outputContainerSlot.HoldableRemoved -= OnFluidContainerRemoved;
        }
   
        public override IEnumerable<InteractionData> GetInteractions()
        {
            var interactions = new List<InteractionData>();
            
            if (IsEnabled)
                interactions.AddRange(base.GetInteractions());
            
            if (IsReadyToCraft)
                interactions.Add(_createInteraction);

            // Insert is offered only while the slot view is visible and the local player is
            // holding something.
            if(_itemsSlot.View.IsVisible && PolymindGames.Player.LocalPlayer.GetModule<IHoldingModule>().IsHolding)
                interactions.Add(_insertInteraction);
            
            // Flush is listed in every state, even while creating, though Flush itself does
            // nothing then.
            interactions.Add(_flushInteraction);

            return interactions;
        }

        public bool IsInteractionEnabled(ICharacter character)
        {
            return !IsCreating && _filters.IsValid(this, character);
        }
        
        public void OnInteract(ICharacter character)
        {
            StartProcess();
        }

        private void OnItemAttached(IGrabbable grabbable)
        {
            if (grabbable == null)
                return;

            //  Is picked from scene
            grabbable.InteractionEnabled = false;
            this.InvokeActionFramesDelayed(1, () =>
            {
                if (grabbable.gameObject.TryGetComponent(out ItemIdentifier itemIdentifier))
                    FluidTracker.AddItem(itemIdentifier);

                _itemsSlot.Detach();
                Destroy(grabbable.gameObject);
            });
        }

        private void OnContainerInserted(ItemDefinition definition)
        {
            // A container reports its ItemDefinition directly, so it is recorded with no frame
            // delay.
            FluidTracker.AddItem(definition);
        }

        private void OnContainersAmountChanged()
        {
            // Items and pouring are accepted only while the input has room and the output is
            // empty. For example, once creation fills the output, both stay closed until the
            // output is drained into a vessel.
            var readyToUse = !_inputContainer.IsFull && _outputContainer.IsEmpty;
            
            _itemsSlot.IsActive = readyToUse;
            IsPourable = readyToUse;
        }

        private void OnFluidContainerInserted()
        {
            // Stopping any previous routine first keeps a single filling coroutine running.
            if (_pouringRoutine != null)
                StopCoroutine(_pouringRoutine);

            _pouringRoutine = StartCoroutine(TryPourIntoContainerEnumerator());
        }

        private void OnFluidContainerRemoved()
        {
            // Nothing needs stopping when no routine was started.
            if (_pouringRoutine == null)
                return;

            StopCoroutine(_pouringRoutine);
            _pouringRoutine = null;
            // Particles are stopped and false is raised here because the stopped coroutine can no
            // longer report the end of filling itself.
            _fillingOutputContainerParticles.Stop();
            FillingOutputContainer?.Invoke(false);
        }
        
        public void StartProcess()
        {
            // Creation is refused while the output still holds fluid, so a finished batch must be
            // drained before the next one.
            if (HasCreatedFluid)
                return;
            
            if (!IsReadyToCraft)
                return;
            
            // A fresh run uses the full preparing duration; LoadState resumes with the saved
            // remaining time instead.
            StartCoroutine(FluidCreationEnumerator(_recipe.PreparingDuration));
        }

        public void Flush()
        {
            if (IsCreating)
                return;

            // Clears the recorded ingredients and reopens the item slot and pouring, whatever the
            // containers currently hold.
            FluidTracker.Clear();

            _itemsSlot.IsActive = true;
            IsPourable = true;
        }

        private IEnumerator FluidCreationEnumerator(float duration)
        {
            OnCreationStarted?.Invoke();

            IsCreating = true;
            _creationUI.enabled = true;
            _creatingPanel.Show(true);
            _itemsSlot.IsActive = false;
            // Ingredient input stays closed for the whole countdown.
            IsPourable = false;

            CreateTimeLeft = duration;
            // The timer is shown against the full PreparingDuration, so a resumed run with 4 of 10
            // seconds left starts at 4/10.
            _timer.Set(CreateTimeLeft, _recipe.PreparingDuration);
            while (CreateTimeLeft > 0)
            {
                CreateTimeLeft -= Time.deltaTime;
                // Clamping keeps the last frame from overshooting below 0.
                CreateTimeLeft = Mathf.Max(0, CreateTimeLeft);

                _timer.Set(CreateTimeLeft, _recipe.PreparingDuration);
                yield return null;
            }

            // Create runs after the countdown, and IsCreating stays true until it returns.
            FluidTracker.Create();

            _creatingPanel.Show(false);
            _creationUI.enabled = false;
            IsCreating = false;
            
            OnCreationFinished?.Invoke();
        }

        private IEnumerator TryPourIntoContainerEnumerator()
        {
            bool isFilling = false;
            // Loops until OnFluidContainerInserted or OnFluidContainerRemoved stops it.
            while (true)
            {
                // A holdable that is not a FluidContainerTool counts as no target.
                var targetFluidContainer = _outputContainerSlot.Holdable as FluidContainerTool;

                //  Output container exists
                if (targetFluidContainer != null && targetFluidContainer.CanBePourIn && !_outputContainer.IsEmpty)
                {
                    var movedFluid = _outputContainer.Remove(_pourOutSpeed * Time.deltaTime);
                    targetFluidContainer.PourIn(movedFluid);

                    // Particles, colour and the true event happen only on the transition into
                    // filling; the colour comes from the first fluid moved.
                    if (!isFilling)
                    {
                        isFilling = true;
                        _fillingOutputContainerParticles.Play();

                        ApplyParticlesColor(_fillingOutputContainerParticles, movedFluid.Color);
                        
                        FillingOutputContainer?.Invoke(true);
                    }
                }
                else
                {
                    // False is raised once, when filling stops because the vessel is full, the
                    // output is empty or the vessel is gone.
                    if (isFilling)
                    {
                        isFilling = false;
                        _fillingOutputContainerParticles.Stop();
                        FillingOutputContainer?.Invoke(false);
                    }
                }

                yield return null;
            }
        }

        private void ApplyParticlesColor(ParticleSystem partciles, Color color)
        {
            // GetComponentsInChildren includes the system on the GameObject itself, so the root
            // and every child are tinted.
            var children = partciles.GetComponentsInChildren<ParticleSystem>();
            foreach (var particleSystem in children)
            {
                var main = particleSystem.main;
                var gradient = main.startColor;

                // RGB comes from the fluid, while the alpha is kept from each system's existing
                // start colour.
                gradient.color = new Color(color.r, color.g, color.b, gradient.color.a);

                main.startColor = gradient;
            }
        }

        public override void OnHoverStart(ICharacter character)
        {
            base.OnHoverStart(character);
            
            // The flush input is live only while the station is hovered; OnHoverEnd removes it.
            InputHelper.RegisterPerformed(_flushInteraction.InputAction, FlushInput);
        }
        
        public override void OnHoverEnd(ICharacter character)
        {
            base.OnHoverEnd(character);
            
            InputHelper.UnregisterPerfomed(_flushInteraction.InputAction, FlushInput);
        }

        private void FlushInput(InputAction.CallbackContext ctx)
        {
            Flush();
        }

        public void LoadState(bool isCreating, float createTimeLeft, FluidRecipeState trackerData)
        {
            if (FluidTracker == null)
            {
                FluidTracker = _recipe.GetTracker(_inputContainer, _outputContainer);
            }
            
            FluidTracker.LoadState(trackerData);

            // Only an unfinished creation needs resuming; an idle station is restored by the
            // tracker state alone.
            if (!isCreating)
                return;
            
            // LoadingFinished is raised once and then cleared, so the lambda runs once.
            GameplayManager.LoadingFinished += () =>
            {
                // The countdown resumes from the saved remaining time, not the full duration.
                StartCoroutine(FluidCreationEnumerator(createTimeLeft));
            };
        }
    }
}
