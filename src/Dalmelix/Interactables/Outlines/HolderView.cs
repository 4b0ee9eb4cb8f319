/*
 * Drives a holder's visual state by swapping the child mesh's material and toggling and colouring
 * an Outlinable outline. Holder events (mount, demount, move, hover, blink, rust) and event-bus
 * grab/drop events set local flags and then call UpdateView, which recomputes material and outline
 * from those flags plus the holder's current state. SetupReferences must run before any
 * subscription, because OnEnable and Start dereference the cached holder and event bus. A blink
 * animation temporarily takes control of the outline, and UpdateView leaves outline and material
 * alone until it finishes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using Dalmelix.Player;
using Dalmelix.Managers;
using BlackboardSystem;
using EPOOutline;
using PolymindGames;

namespace Dalmelix.Interactables.Outlines
{
    [RequireComponent(typeof(Outlinable))]
    public class HolderView : MonoBehaviour
    {
        /// <summary>
        /// Each serialized value is resolved through GetValue at the moment it is used, so the
        /// configured material, colour or duration is read fresh on every view update.
        /// </summary>
        [Header("Materials")]
        [SerializeField] BlackboardValue m_GhostMaterial = new(AnyValue.ValueType.Material);
        [SerializeField] BlackboardValue m_HoveredMaterial = new(AnyValue.ValueType.Material);
        [SerializeField] BlackboardValue m_QuestMaterial = new(AnyValue.ValueType.Material);
        [SerializeField] BlackboardValue m_RustedMaterial = new(AnyValue.ValueType.Material);

        [Header("Colors")]
        [SerializeField] BlackboardValue m_MountedOutlineColor = new(AnyValue.ValueType.Color);
        [SerializeField] BlackboardValue m_LooseOutlineColor = new(AnyValue.ValueType.Color);
        [SerializeField] BlackboardValue m_QuestOutlineColor = new(AnyValue.ValueType.Color);
        [SerializeField] BlackboardValue m_BlockingBlinkColor = new(AnyValue.ValueType.Color);
        [SerializeField] BlackboardValue m_RustedOutlineColor = new(AnyValue.ValueType.Color);
        
        [Header("Animations")]
        [SerializeField] BlackboardValue m_PartBlinkDuration = new(AnyValue.ValueType.Float);

        /// <summary>
        /// These flags are the inputs UpdateView combines; OnDisable clears all of them except
        /// m_Initialized.
        /// </summary>
        private bool m_Initialized, m_IsBlinking, m_IsQuest, m_IsHovered, m_HasValidTool;
        private IHolder m_Holder;
        private MeshRenderer m_MeshRenderer;
        /// <summary>
        /// Cached in SetupReferences from the renderer's shared material, so a mounted, non-rusted
        /// holder can be switched back to its look from before any ghost or hover material was
        /// applied.
        /// </summary>
        private Material m_OriginalMaterial;
        private Outlinable m_Outlinable;

        private IEventBus _eventBus;

        /// <summary>
        /// True only for quality strictly between 0 and 1. For example, 0.5 gives true, while 0 or
        /// 1 gives false.
        /// </summary>
        public bool IsPartiallyMounted
        {
            get
            {
                var q = m_Holder.Quality;
                return q > 0.0f && q < 1.0f;
            }
        }

        /// <summary>
        /// False for holders that do not implement IRustable, as well as for rustable holders that
        /// are not rusted.
        /// </summary>
        private bool IsRusted() => m_Holder is IRustable { IsRusted: true };

        /// <summary>
        /// The guard and SetupReferences make repeated setup a no-op, because SetupReferences
        /// checks the same flag again.
        /// </summary>
        private void Awake()
        {
            if (m_Initialized)
                return;

            SetupReferences();
        }
        
        /// <summary>
        /// Owner slot events are hooked here and again in OnInitialized, so slot insertion and
        /// removal re-run UpdateView to hide or show the mesh.
        /// </summary>
        private void Start()
        {
            if (m_Holder.Owner)
            {
                m_Holder.Owner.SlotInserted += UpdateView;
                m_Holder.Owner.SlotRemoved += UpdateView;
            }

            UpdateView();
        }

        /// <summary>
        /// Relies on Awake having already cached m_Holder and _eventBus; both are dereferenced
        /// without checks.
        /// </summary>
        private void OnEnable()
        {
            m_Holder.Initialized += OnInitialized;
            m_Holder.Mounted += UpdateView;
            m_Holder.Demounted += UpdateView;
            m_Holder.Moved += OnMoved;
            m_Holder.HoverEnter += OnHoverEnter;
            m_Holder.HoverExit += OnHoverExit;
            m_Holder.Blinking += OnBlockedBlinking;
            
            if (m_Holder is IRustable rustable)
                rustable.RustChanged += OnRustChanged;
            
            _eventBus.Register<GrabHoldableEvent>(OnHoldableGrab);
            _eventBus.Register<DropHoldableEvent>(OnHoldableDrop);

            // Restore the held-tool state manually if something is already in hand.
            if (m_Initialized && GameplayManager.IsInitialized && PolymindGames.Player.LocalPlayer != null &&
                PolymindGames.Player.LocalPlayer.TryGetModule<IHoldingModule>(out var holdingModule) && holdingModule.IsHolding)
            {
                OnHoldableGrab(holdingModule.Holding);
            }
        }

        /// <summary>
        /// Unhooks the same handlers OnEnable added, plus the owner slot handlers when an owner
        /// exists.
        /// </summary>
        private void OnDisable()
        {
            m_Holder.Initialized -= OnInitialized;
            m_Holder.Mounted -= UpdateView;
            m_Holder.Demounted -= UpdateView;
            m_Holder.Moved -= OnMoved;
            m_Holder.HoverEnter -= OnHoverEnter;
            m_Holder.HoverExit -= OnHoverExit;
            m_Holder.Blinking -= OnBlockedBlinking;
            
            if (m_Holder.Owner != null)
            {
                m_Holder.Owner.SlotInserted -= UpdateView;
                m_Holder.Owner.SlotRemoved -= UpdateView;
            }
            
            if (m_Holder is IRustable rustable)
                rustable.RustChanged -= OnRustChanged;
            
            _eventBus.Unregister<GrabHoldableEvent>(OnHoldableGrab);
            _eventBus.Unregister<DropHoldableEvent>(OnHoldableDrop);

            // Reset the view state so the next OnEnable syncs the outline to the real state.
            m_Outlinable.enabled = false;
            m_IsHovered = false;
            m_IsBlinking = false;
            m_IsQuest = false;
            m_HasValidTool = false;
        }

        /// <summary>
        /// Raised by the holder, so owner slot hooks and the view are refreshed once the holder
        /// reports its owner as ready.
        /// </summary>
        private void OnInitialized()
        {
            if (m_Holder.Owner != null)
            {
                m_Holder.Owner.SlotInserted += UpdateView;
                m_Holder.Owner.SlotRemoved += UpdateView;
            }

            UpdateView();
        }

        public void MarkQuest(bool state)
        {
            // Sets or clears the quest flag as requested.
            m_IsQuest = state;
            UpdateView();
        }
        
        /// <summary>
        /// Order matters: the event bus and components must be fetched before the original material
        /// is read from the child renderer.
        /// </summary>
        private void SetupReferences()
        {
            if (m_Initialized)
                return;
            
            GameplayManager.GetManager(out _eventBus);

            m_Holder = GetComponent<IHolder>();
            m_Outlinable = GetComponent<Outlinable>();
            m_MeshRenderer = GetComponentInChildren<MeshRenderer>();

            // The shared material, not an instance, is read here, so restoring it later assigns
            // the same asset back.
            m_OriginalMaterial = m_MeshRenderer.sharedMaterial;
            m_Outlinable.enabled = false;
            
            m_Initialized = true;
        }
        
        private void OnMoved(float progress)
        {
            UpdateView();
        }

        private void OnHoverEnter()
        {
            m_IsHovered = true;
            UpdateView();
        }
        
        private void OnHoverExit()
        {
            m_IsHovered = false;
            UpdateView();
        }

        private void OnRustChanged(bool rusted) => UpdateView();
        
        /// <summary>
        /// A rusted holder blinks in the rusted outline colour; otherwise it uses the blocking
        /// colour. Re-triggers during a blink are ignored.
        /// </summary>
        private void OnBlockedBlinking()
        {
            if (m_IsBlinking)
                return;
            
            Blink(IsRusted() ? m_RustedOutlineColor.GetValue<Color>() : m_BlockingBlinkColor.GetValue<Color>());
        }
        
        /// <summary>
        /// Takes the outline over completely until both tween legs finish; UpdateView skips its
        /// material and outline work while m_IsBlinking is set.
        /// </summary>
        private void Blink(Color color)
        {
            if (m_IsBlinking)
                return;
            
            m_IsBlinking = true;
            m_Outlinable.enabled = true;
            m_Outlinable.OutlineParameters.DilateShift = 0.0f;
            m_Outlinable.OutlineParameters.Color = color;
            
            // Dilate shift grows from 0 to 1 and then shrinks back to 0, each leg lasting the
            // configured duration. A duration of 0.25, for example, gives a half-second blink.
            m_Outlinable.OutlineParameters.DODilateShift(1.0f, m_PartBlinkDuration.GetValue<float>()).OnComplete(() =>
            {
                m_Outlinable.OutlineParameters.DODilateShift(0.0f, m_PartBlinkDuration.GetValue<float>()).OnComplete(() =>
                {
                    m_IsBlinking = false;
                    
                    if (!m_IsHovered)
                        m_Outlinable.enabled = false;

                    // The shift is set back to 1 after the blink before UpdateView recolours and,
                    // if hovered, re-enables the outline.
                    m_Outlinable.OutlineParameters.DilateShift = 1.0f;
                    UpdateView();
                });
            });
        }
        
        private void OnHoldableGrab(GrabHoldableEvent ctx) => OnHoldableGrab(ctx.Holdable);
        
        /// <summary>
        /// Only a WorkshopTool that the holder accepts sets the flag; any other grab leaves the
        /// current state untouched.
        /// </summary>
        private void OnHoldableGrab(IHoldable holdable)
        {
            if (holdable is WorkshopTool tool && m_Holder.IsToolValid(tool))
            {
                m_HasValidTool = true;
                UpdateView();
            }
        }
        
        private void OnHoldableDrop(DropHoldableEvent ctx) => OnHoldableDrop(ctx.Holdable);
        
        /// <summary>
        /// Any drop clears the flag, whichever holdable was dropped.
        /// </summary>
        private void OnHoldableDrop(IHoldable holdable)
        {
            if (m_HasValidTool)
            {
                m_HasValidTool = false;
                UpdateView();
            }
        }
        
        /// <summary>
        /// The outcome depends on the current flags and holder state, so the method can be called
        /// repeatedly from any event.
        /// </summary>
        private void UpdateView()
        {
            // The mesh is hidden when an owner exists but is not inside its slot; in that case the
            // method returns, leaving the outline as it was.
            m_MeshRenderer.enabled = m_Holder.Owner == null || m_Holder.Owner.IsInsideSlot;

            if (!m_MeshRenderer.enabled)
                return;
            
            // During a blink only mesh visibility is updated.
            if (!m_IsBlinking)
            {
                // A demounted holder shows an outline only while a valid tool is held. Its
                // material priority is hovered, then quest, then ghost.
                if (m_Holder.IsDemounted)
                {
                    m_Outlinable.enabled = m_HasValidTool;
                    m_Outlinable.OutlineParameters.Color = m_LooseOutlineColor.GetValue<Color>();
                    Material material = m_IsHovered ? m_HoveredMaterial.GetValue<Material>() : 
                                                        m_IsQuest? m_QuestMaterial.GetValue<Material>() :
                                                                    m_GhostMaterial.GetValue<Material>();
                    m_MeshRenderer.sharedMaterial = material;
                }
                else
                {
                    
                    // Rusted, mounted holders use the rusted material; all others use the cached
                    // original material.
                    var finalMaterial = IsRusted() ? m_RustedMaterial.GetValue<Material>() : m_OriginalMaterial;
                    
                    m_MeshRenderer.sharedMaterial = finalMaterial;
                    // For example, a holder at quality 0.5 with a valid tool in hand shows an
                    // outline even when it is neither hovered nor marked for a quest.
                    m_Outlinable.enabled = m_IsHovered || m_IsQuest || (IsPartiallyMounted && m_HasValidTool);
                    
                    if(!m_Outlinable.enabled) { return; }
                    
                    // Rust takes precedence over the hover and quest colours below.
                    if (m_Holder is IRustable rustable && rustable.IsRusted)
                    {
                        PolymindGames.Player player = PolymindGames.Player.LocalPlayer;
                        // Without an initialized local player, the held tool cannot be checked, so
                        // the mounted colour is used.
                        if (player == null || !player.IsInitialized)
                        {
                            m_Outlinable.OutlineParameters.Color = m_MountedOutlineColor.GetValue<Color>();
                            return;
                        }
                        IHoldingModule holdingModule = player.GetModule<IHoldingModule>();
                        // Holding a WD40Tool shows the mounted colour; anything else, or an empty
                        // hand, shows the rusted colour.
                        m_Outlinable.OutlineParameters.Color = holdingModule.IsHolding && holdingModule.Holding is WD40Tool ? m_MountedOutlineColor.GetValue<Color>() : m_RustedOutlineColor.GetValue<Color>();
                        return;
                    }
                    // Hover colours come first, then the quest colour, and otherwise the loose
                    // colour, which covers a partially mounted holder with a valid tool.
                    if (m_IsHovered)
                    {
                        if (m_Holder.IsMounted)
                            m_Outlinable.OutlineParameters.Color = m_MountedOutlineColor.GetValue<Color>();
                        else if (m_Holder.IsDemounted)
                            m_Outlinable.OutlineParameters.Color = m_LooseOutlineColor.GetValue<Color>();
                        else
                            m_Outlinable.OutlineParameters.Color = m_LooseOutlineColor.GetValue<Color>();
                    }
                    else if (m_IsQuest)
                    {
                        m_Outlinable.OutlineParameters.Color = m_QuestOutlineColor.GetValue<Color>();
                    }
                    else
                    {
                        m_Outlinable.OutlineParameters.Color = m_LooseOutlineColor.GetValue<Color>();
                    }
                }
            }
        }
    }
}
