/*
 * Drives a hand-held fluid vessel that moves fluid into an aimed-at IPourInContainer, out of the
 * vessel while the secondary action is held, and into the character's drugs module while drinking.
 * It can also connect itself to a flowing IFlowingOutBehaviour target. Use sends each input phase
 * to HandleDrinking first, then to HandlePouringOut, and only then to the base tool. HandleHit,
 * HandleHitMiss and HandleUseFinished handle aimed use. Aimed pouring and pouring out both wait
 * until the snapper reports snapped and m_PouringDelay has passed; m_IsSnapped and m_PouringTime
 * track this, and DisableEffects resets them. Drinking is armed by a miss with a drinkable,
 * non-empty vessel and lasts until release, emptying or the end of use.
 */
using Dalmelix.Fluids;
using Dalmelix.Player;
using Dalmelix.Stations;
using MELRALIX;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Dalmelix.Interactables
{
    public class FluidContainerTool : UsableWorkshopTool, IPourable, IBehaviour
    {
        /// <summary>
        /// Colliders switched together by SetInteractionColliders; the array defaults to empty, so
        /// the loop does nothing when none are assigned.
        /// </summary>
        [SerializeField] private Collider[] m_InteractionColliders = System.Array.Empty<Collider>();
        /// <summary>
        /// The cap is hidden while the vessel is grabbed or sits in a slot and shown again when it
        /// is released or removed; each toggle is skipped when no cap is assigned.
        /// </summary>
        [Header("References")]
        [SerializeField] private GameObject m_Cap = null;
        [SerializeField] private FluidContainerBehaviour m_FluidContainer = null;
        [SerializeField] private ParticleSystem m_FluidParticles = null;
        /// <summary>
        /// Seconds after the snapper first reports snapped before any fluid leaves the vessel, used
        /// by both aimed pouring and pouring out.
        /// </summary>
        [SerializeField] private float m_PouringDelay = 0.1f;
        /// <summary>
        /// Amount removed per second: each frame takes m_PouringSpeed * Time.deltaTime, so at 100
        /// and a 0.02 s frame, 2 units leave per frame. Drinking uses the same rate but without the
        /// delay.
        /// </summary>
        [SerializeField] private float m_PouringSpeed = 100f;
        [Header("Data")]
        [SerializeField] private bool m_IsContainerMixable = false;
        [Header("Drinking")] 
        [SerializeField] private bool m_IsDrinkable = false;
        /// <summary>
        /// The flowing-out target connected on the last aimed hit, kept so that a miss or the end
        /// of use can disconnect it with ConnectContainer(null).
        /// </summary>
        private IFlowingOutBehaviour _flowingOut;
        private bool m_IsPouringOut = false;
        /// <summary>
        /// Latches on the first frame the snapper is snapped, so m_PouringTime is set once per
        /// snap; DisableEffects clears it, which makes the next snap wait the full delay again.
        /// </summary>
        private bool m_IsSnapped = false;
        /// <summary>
        /// Armed by HandleHitMiss and cleared on primary release, on emptying, or in
        /// HandleUseFinished; while it is set, Use hands every input to HandleDrinking.
        /// </summary>
        private bool m_IsDrinking = false;
        private float m_PouringTime = 0;
        public event UnityAction<IPourInContainer, Fluid> OnPouringToContainer;
        public event UnityAction OnStartPouringOut;
        public event UnityAction OnStopPouringOut;
        /// <summary>
        /// Static, so one subscriber hears about every vessel: true with the target while pouring
        /// into it, false with null on a miss or at the end of use.
        /// </summary>
        public static event UnityAction<bool, FluidContainerTool, IPourInContainer> OnShowContainerInfo;
        /// <summary>
        /// Only fullness is checked, and PourIn applies the same test before adding.
        /// </summary>
        public bool CanBePourIn => !Container.IsFull;
        public bool IsMixable => m_IsContainerMixable;
        public bool IsDrinkable => m_IsDrinkable;
        
        public IFluidContainer Container => m_FluidContainer;

        [field: SerializeField, FormerlySerializedAs("Cap")]
        public Transform PouringPoint { get; set; }

        private IToolSnapper m_Snapper;
        /// <summary>
        /// Resolved through Game.Instance on every read; only aimed pouring uses it, for the fluid
        /// amount multiplier.
        /// </summary>
        private DrugsConfiguration DrugsConfig => Game.Instance.Database.Settings.Drugs;

        protected override void Awake()
        {
            base.Awake();
            // Every other member reads m_Snapper without a null check, so the GameObject must
            // carry an IToolSnapper.
            m_Snapper = GetComponent<IToolSnapper>();
        }

        protected override void OnInsertedInSlot(IHoldableSlot slot)
        {
            if (m_Cap != null)
                m_Cap.SetActive(false);
        }

        protected override void OnRemovedFromSlot(IHoldableSlot slot)
        {
            if (m_Cap != null)
                m_Cap.SetActive(true);
        }

        public void PourIn(Fluid fluid)
        {
            // Fluid arriving at a full vessel is ignored; otherwise it is handed to Container.Add
            // and a hover state update is requested.
            if (CanBePourIn)
            {
                Container.Add(fluid);
                RequestHoverStateUpdate();
            }
        }
        public override bool CanBeDropped()
        {
            // Dropping also requires the snapper to be back in its default position, so a vessel
            // held at a pouring or drinking pose cannot be let go.
            return m_Snapper.IsInDefaultPosition && base.CanBeDropped();
        }
        public override bool Use(PolymindGames.WieldableSystem.UsePhase usePhase, PolymindGames.InputSystem.Behaviours.UseAction useAction)
        {
            // An unequipped or blocked vessel reports the use as unhandled without touching any
            // state.
            if(!IsEquipped || UseBlocker.IsBlocked)
                return false;

            // Drinking is checked first, so while m_IsDrinking is set the primary action never
            // reaches pouring; its release still reaches the base behaviour, which ends the use so
            // the vessel can be dropped again.
            if (HandleDrinking(usePhase, useAction))
            {
                if (usePhase == PolymindGames.WieldableSystem.UsePhase.Finished)
                    base.Use(usePhase, useAction);
                return true;
            }

            // Reached only when not drinking; a handled secondary action stops here and never
            // reaches the base use.
            if(HandlePouringOut(usePhase, useAction))
                return true;
            
            return base.Use(usePhase, useAction);
        }

        private bool HandlePouringOut(PolymindGames.WieldableSystem.UsePhase usePhase, PolymindGames.InputSystem.Behaviours.UseAction useAction)
        {
            if(useAction == PolymindGames.InputSystem.Behaviours.UseAction.Secondary)
            {
                // Runs on every secondary phase, before any of the branches below.
                _dropCooldown.Consume();

                // Pouring out starts once, on Performed and with fluid inside. An empty vessel
                // falls through and the secondary action is still reported as handled.
                if (usePhase == PolymindGames.WieldableSystem.UsePhase.Performed && !m_IsPouringOut && !Container.IsEmpty)
                {
                    m_IsPouringOut = true;
                    OnStartPouringOut?.Invoke();
                    SetParticlesColor();
                    return true;
                }

                // Release ends pouring out: the snapper is reset, particles stop, OnStopPouringOut
                // is raised and the flag drops. A release without pouring does nothing.
                if (usePhase == PolymindGames.WieldableSystem.UsePhase.Finished)
                {
                    if (m_IsPouringOut)
                    {
                        (m_Snapper as FluidContainersSnapper)?.ResetUsing();
                        DisableEffects(); 
                        OnStopPouringOut?.Invoke();
                        m_IsPouringOut = false;
                    }  
                }
                else
                {
                    if (m_IsPouringOut)
                    {
                        // Each non-final phase points the snapper at the pouring transform of the
                        // character's IUsingModule again.
                        var pouringModule = this.Character.GetModule<IUsingModule>();
                        (m_Snapper as FluidContainersSnapper).SetUsing(pouringModule.PoutingTransform);

                        //  Is pouring if is snapped
                        if (m_Snapper.IsSnapped)
                        {
                            // The first snapped frame sets the start time; for example, at
                            // Time.time 5.0 with a 0.1 delay, fluid starts leaving only after 5.1.
                            if (!m_IsSnapped)
                            {
                                m_PouringTime = Time.time + m_PouringDelay;
                                m_IsSnapped = true;
                            }

                            if (m_IsSnapped && Time.time > m_PouringTime)
                            {
                                // The removed fluid is not passed anywhere, so it simply leaves
                                // the container.
                                Container.Remove(m_PouringSpeed * Time.deltaTime);

                                if (!m_FluidParticles.isPlaying)
                                    m_FluidParticles.Play();
                            }
                        }

                        //  Stop
                        if (Container.IsEmpty)
                        {
                            (m_Snapper as FluidContainersSnapper).ResetUsing();
                            // Emptying mid-pour ends it the same way a release does, so the later
                            // Finished phase finds m_IsPouringOut false and skips the cleanup.
                            DisableEffects();
                            OnStopPouringOut?.Invoke();
                            m_IsPouringOut = false;
                        }
                    }
                }

                // Any secondary phase is reported as handled, whether or not fluid moved.
                return true;
            }

            return false;
        }
        
        private bool HandleDrinking(PolymindGames.WieldableSystem.UsePhase usePhase, PolymindGames.InputSystem.Behaviours.UseAction useAction)
        {
            // While drinking, every action is claimed, so secondary input cannot start pouring
            // out; only primary input changes anything.
            if (m_IsDrinking)
            {
                if (useAction == PolymindGames.InputSystem.Behaviours.UseAction.Primary)
                {
                    if (usePhase == PolymindGames.WieldableSystem.UsePhase.Finished)
                    {
                        // Releasing the primary action stops drinking and frees the snapper; Use
                        // then still passes this Finished phase to the base.
                        m_IsDrinking = false;
                        (m_Snapper as FluidContainersSnapper)?.ResetUsing();
                    }
                    else
                    {
                        // Other primary phases point the snapper at the character's drinking
                        // transform.
                        var pouringModule = this.Character.GetModule<IUsingModule>();
                        (m_Snapper as FluidContainersSnapper)?.SetUsing(pouringModule.DrinkingTransform);

                        //  Is pouring if is snapped
                        if (!Container.IsEmpty && m_Snapper.IsSnapped)
                        {
                            // No delay applies here: every snapped frame removes m_PouringSpeed *
                            // Time.deltaTime and hands that fluid to the drugs module.
                            Character.GetModule<IDrugsModule>(out var drugsModule);
                            
                            var fluid = Container.Remove(m_PouringSpeed * Time.deltaTime);
                            drugsModule.Drink(fluid);
                        }

                        //  Stop
                        if (Container.IsEmpty)
                        {
                            (m_Snapper as FluidContainersSnapper)?.ResetUsing();
                            // An empty vessel ends drinking by itself, so later primary phases
                            // fall through to pouring or the base use.
                            m_IsDrinking = false;
                        }
                    }
                }

                return true;
            }
            return false;
        }

        public override void HandleHit(RaycastHit hitInfo)
        {
            if (m_Snapper.IsSnapped)
            {
                // The first snapped hit only starts the delay and returns, so nothing is poured on
                // that frame.
                if (!m_IsSnapped)
                {
                    m_PouringTime = Time.time + m_PouringDelay;
                    m_IsSnapped = true;
                    return;
                }

                // Later hits pour only after the delay and only when the ray struck a collider.
                if (m_IsSnapped && Time.time > m_PouringTime && hitInfo.collider != null)
                {
                    var hitObject = hitInfo.GetTarget();
                    // Pouring to container
                    if (hitObject.TryGetComponent(out IPourInContainer pourInComponent))
                    {
                        var fluid = Container.Remove(m_PouringSpeed * Time.deltaTime);

                        if (!m_FluidParticles.isPlaying)
                            m_FluidParticles.Play();

                        // The removed fluid goes through Multiply with the configured
                        // FluidsAmountMultiplier before the target and both events receive it.
                        fluid.Multiply(DrugsConfig.FluidsAmountMultiplier);
                        
                        pourInComponent.PourIn(fluid);
                        OnPouringToContainer?.Invoke(pourInComponent, fluid);
                        OnShowContainerInfo?.Invoke(true, this, pourInComponent);
                    }
                    // Pouring out
                    else if (hitObject.TryGetComponent(out IFlowingOutBehaviour flowingOutBehaviour))
                    {
                        // A flowing-out target is connected rather than poured into, and it is
                        // remembered so it can be disconnected later.
                        _flowingOut = flowingOutBehaviour;
                        _flowingOut.ConnectContainer(this);
                    }
                }
            }
            else
            {
                // Losing the snap stops the particles and resets the latch, so resuming must wait
                // the delay again.
                DisableEffects();
            }
        }

        public override void HandleHitMiss()
        {
            DisableEffects();
            OnShowContainerInfo?.Invoke(false, this, null);
            
            if (_flowingOut != null)
            {
                _flowingOut.ConnectContainer(null);
            }

            _flowingOut = null;
            
            //  Check if is drinkable
            if (IsDrinkable && !Container.IsEmpty)
                m_IsDrinking = true;
        }

        public override void HandleUseStart()
        {
            // The particle colour is taken from the current fluid once, at the start of use.
            SetParticlesColor();
        }

        public override void HandleUseFinished()
        {
            DisableEffects();
            OnShowContainerInfo?.Invoke(false, this, null);
            
            if (_flowingOut != null)
            {
                _flowingOut.ConnectContainer(null);
            }
            
            _flowingOut = null;
            // Ending the use also disarms drinking, so the next miss must arm it again.
            m_IsDrinking = false;
        }

        private void DisableEffects()
        {
            m_IsSnapped = false;
            // StopEmittingAndClear also removes particles already alive, not only new emission.
            m_FluidParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        public override void OnGrab(IHoldingModule holder)
        {
            base.OnGrab(holder);

            if (m_Cap != null)
                m_Cap.SetActive(false);
        }

        public override void OnStopGrab()
        {
            base.OnStopGrab();
            
            if (m_Cap != null)
                m_Cap.SetActive(true);
        }
        
        public override bool CanBeUsed(RaycastHit hit)
        {
            var target = hit.GetTarget();
            
            //  Pour in
            if (target.TryGetComponent(out IPourInContainer containerComponent) && containerComponent.CanBePourIn && !Container.IsEmpty)
                return true;
            
            //  Pour out
            if (target.TryGetComponent(out IFlowingOutBehaviour flowingOutComponent) && flowingOutComponent.IsFlowing && !Container.IsFull)
                return true;
            
            return false;
        }
        
        public void SetInteractionColliders(bool enabled)
        {
            foreach (var boxCollider in m_InteractionColliders)
            {
                boxCollider.enabled = enabled;
            }
        }

        private void SetParticlesColor()
        {
            var fluid = Container.Fluid;

            var main = m_FluidParticles.main;
            // Only the main module's start colour changes, so particles already emitted keep their
            // colour.
            main.startColor = fluid.Color;
        }
    }
}
