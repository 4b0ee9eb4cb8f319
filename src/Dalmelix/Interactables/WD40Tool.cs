/*
 * Runs a held spray tool that removes rust. While grabbed, a coroutine casts a ray along the
 * character's view every frame and keeps the nearest rusted IRustable as the hover target, calling
 * its enter and exit hooks as the target changes. Use handles the primary action. Started consumes
 * the unrust cooldown, warns if the can is empty and, with no target, highlights the blockers of
 * the car part in view. Performed reports the target point to listeners, runs particles and
 * looping audio while the snapper is snapped, and clears rust and spends durability when the
 * unrust cooldown is ready. Canceled stops the effects. Releasing the tool restores its colliders,
 * stops the search and exits hover on the current target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dalmelix.Player;
using Dalmelix.Saving;
using Dalmelix.UI.Interaction;
using Dalmelix.Vehicles;
using Dalmelix.Vehicles.Doors;
using MELRALIX.Audio;
using PolymindGames;
using PolymindGames.ImpactSystem;
using PolymindGames.InputSystem.Behaviours;
using PolymindGames.ProceduralMotion;
using PolymindGames.SaveSystem;
using PolymindGames.WieldableSystem;
using Toolbox.Pooling;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace Dalmelix.Interactables
{
    public class WD40Tool : WorkshopTool, IUseInputHandler, IUsingEvents, IDurableToolDisplayInfo
    {
        /// <summary>
        /// The same distance, mask and trigger setting drive both the per-frame target search and
        /// the one-shot highlight ray.
        /// </summary>
        [Header("Hit Data"), SerializeField] private float m_HitDistance;
        [SerializeField] private LayerMask m_HitMask;
        [SerializeField] private QueryTriggerInteraction m_HitTriggers;
        [SerializeField] private ParticleSystem _useParticles;

        [FormerlySerializedAs("_equipment")] [SerializeField]
        private ToolDurability _durability;

        [Header("Audio")] [SerializeField] private AudioReference _pickUpAudio;
        [SerializeField] private AudioReference _usingAudio;
        [SerializeField] private AudioReference _depletedAudio;

        [Header("Messages")] [SerializeField] private LocalizedString _emptyContainerMessage;
        [SerializeField] private LocalizedString _runOutOfMessage;

        /// <summary>
        /// The tool's own child colliders are disabled for as long as it is grabbed and enabled
        /// again on release.
        /// </summary>
        private Collider[] _colliders;

        private Coroutine _raycastingCoroutine;
        private IToolSnapper _snapper;

        /// <summary>
        /// CanBeDropped refuses a drop until this is ready; it is consumed when a use starts with
        /// no rust target.
        /// </summary>
        public Cooldown _dropCooldown = new Cooldown(.1f);
        /// <summary>
        /// Consumed when use starts, when the hover target changes, and on every Performed call
        /// while the tool is not snapped. Rust is cleared only on a Performed call where this is
        /// ready and the tool is snapped.
        /// </summary>
        public Cooldown _unrustCooldown = new Cooldown(1f);
        /// <summary>
        /// The current hover target, written by the search coroutine and cleared when the tool is
        /// released.
        /// </summary>
        protected IRustable Rustable;

        /// <summary>
        /// Holds the looping use sound so it is started only once and can be stopped on cancel, on
        /// unsnap or on destroy.
        /// </summary>
        private AudioPlayer _usingAudioPlayer;


        public float Durability => _durability.Durability;
        public float MaximalDurability => _durability.TotalDurability;
        
        public event UnityAction<bool, RaycastHit> TargetHit;
        
        public event UnityAction UsingStart;
        
        public event UnityAction UsingFinished;


        protected override void Awake()
        {
            base.Awake();

            _snapper = GetComponent<IToolSnapper>();
            _colliders = GetComponentsInChildren<Collider>();
        }

        private void OnDestroy()
        {
            // Stops the looping sound if the tool is destroyed in the middle of a use.
            if (_usingAudioPlayer != null)
                _usingAudioPlayer.Stop();
            
            _usingAudioPlayer = default;
        }

        /// <summary>
        /// A single handler is kept for the tool's lifetime, so blocks added to it persist.
        /// </summary>
        public ActionBlockHandler UseBlocker { get; } = new ActionBlockHandler();  

        public bool Use(UsePhase usePhase, UseAction useAction)
        {
            // When the tool is not equipped or a block is active, it returns false so the input is
            // not handled.
            if (IsEquipped == false || UseBlocker.IsBlocked)
                return false;

            if (useAction == UseAction.Primary)
            {
                if (usePhase == UsePhase.Started)
                {
                    _unrustCooldown.Consume();
                    
                    UsingStart?.Invoke();
                    
                    // An empty can only warns here; the started phase still goes on.
                    if (_durability.Has == false)
                    {
                        MessagesDisplayer.PushMessage(_emptyContainerMessage.GetLocalizedString(Title),
                            MessageType.Warning);
                        _depletedAudio.Play(transform);
                    }
                }
                else if (usePhase == UsePhase.Canceled)
                {
                    _useParticles.Stop();
                    if (_usingAudioPlayer != null)
                    {
                        _usingAudioPlayer.Stop();
                        _usingAudioPlayer = default;
                    }
                    
                    UsingFinished?.Invoke();
                }


                // Starting a use with nothing rusted in view highlights whatever blocks the car
                // part under the crosshair.
                if (usePhase == UsePhase.Started)
                    if (Rustable == null)
                    {
                        TryHighlightPart();
                        _dropCooldown.Consume();
                    }
 
                if (usePhase == UsePhase.Performed)
                {
                    // The reported point is the rustable's RustRemoveTransform, with the normal
                    // facing back along its forward axis. Without a target or durability,
                    // listeners get false and a default hit.
                    if (Rustable != null && _durability.Has)
                    {
                        RaycastHit hit = new RaycastHit()
                        {
                            point = Rustable.RustRemoveTransform.position,
                            normal = -Rustable.RustRemoveTransform.forward
                        };
                        TargetHit?.Invoke(true,hit);
                    }
                    else
                    {
                        TargetHit?.Invoke(false, default);
                    }
                    
                    
                    // Particles, sound and rust removal run only while the snapper reports the
                    // tool as snapped.
                    if (_snapper.IsSnapped)
                    {
                        _useParticles.Play();
                        if (_usingAudioPlayer == null)
                            _usingAudioPlayer = _usingAudio.Play(transform, true);
                        // Clearing IsRusted makes the search coroutine skip this object from then
                        // on, so the hover target is dropped on its next pass.
                        if (_unrustCooldown.IsReady)
                        {
                            Rustable.IsRusted = false;
                            _durability.Consume();
                            if (_durability.Has == false)
                            {
                                MessagesDisplayer.PushMessage(_runOutOfMessage.GetLocalizedString(Title),
                                    MessageType.Warning);
                                _depletedAudio.Play(transform);
                            }
                        }
                    }
                    else
                    {
                        // Leaving the snapped position consumes the cooldown and stops all
                        // effects, so rust removal has to wait for the cooldown again.
                        _unrustCooldown.Consume();
                        _useParticles.Stop();
                        if (_usingAudioPlayer != null)
                        {
                            _usingAudioPlayer.Stop();
                            _usingAudioPlayer = default;
                        }
                    }
                }

                // Every primary-action phase counts as handled, and any other action returns
                // false.
                return true;
            }

            return false;
        }

        public override bool CanBeDropped()
        {
            // Drops are allowed only once the drop cooldown is ready and the snapper is back in
            // its default position.
            return _dropCooldown.IsReady && _snapper.IsInDefaultPosition;
        }

        protected override void OnGrabbed(IHoldingModule holder)
        {
            SetColliders(false);
            // One search coroutine runs per grab. OnGrabbedStopped stops it through the same
            // reference.
            _raycastingCoroutine = StartCoroutine(FindTargetEnumerator());

            _pickUpAudio.Play();
        }

        protected override void OnGrabbedStopped()
        {
            SetColliders(true);
            this.TryStopCoroutine(ref _raycastingCoroutine);
            if (Rustable != null)
            {
                Rustable.OnHoverExit(this);
                Rustable = null;
            }
        }

        /// <summary>
        /// Returns the rusted IRustable whose hit point is closest to the view position; for
        /// example, hits at 2.0 and 1.2 units pick the 1.2 one. Objects that are not rusted are
        /// ignored, only the first hits entries are read, and with no match it returns null and a
        /// default hit.
        /// </summary>
        private (IRustable rustable,RaycastHit hit) FindTarget(int hits,RaycastHit[] hitsInfo)
        {
            IRustable foundRustable = null;
            RaycastHit foundHit = default;
            float distance = float.MaxValue;
            for (int i = 0; i < hits; i++)
            {
                RaycastHit hit = hitsInfo[i];
                IRustable rustable = hit.collider.GetComponentInParent<IRustable>();
                if (rustable != null && rustable.IsRusted)
                {
                    float _distance = Vector3.Distance(hit.point, Character.ViewTransform.position);
                    Debug.DrawRay(hit.point, Vector3.up,Color.brown);
                    if (_distance < distance)
                    {
                        distance = _distance;
                        foundRustable = rustable;
                        foundHit = hit;
                    }
                }
            }

            return (foundRustable,foundHit);
        }

        private IEnumerator FindTargetEnumerator()
        {
            int hits = 0;
            // Loops every frame until OnGrabbedStopped stops the coroutine.
            while (true)
            {
                RaycastHit[] hitsInfo = PhysicsUtils.RaycastAllNonAlloc(
                    new Ray(Character.ViewTransform.position, Character.ViewTransform.forward),
                    m_HitDistance, ref hits, m_HitMask, Character.Colliders, m_HitTriggers);

                var (rustable, hit) = FindTarget(hits, hitsInfo);

                if (rustable == null)
                {
                    if (Rustable != null)
                    {
                        Rustable.OnHoverExit(this);
                        Rustable = null;
                    }
                }
                else if ((object) Rustable as UnityEngine.Object != (object) rustable as UnityEngine.Object)
                {
                    if (Rustable != null)
                        Rustable.OnHoverExit(this);

                    Rustable = rustable;
                    Rustable.OnHoverEnter(this);
                    // Every change of target consumes the unrust cooldown.
                    _unrustCooldown.Consume();
                }

                yield return null;
            }
        }

        private void TryHighlightPart()
        {
            // A single nearest hit is enough here; only its CarPartBehaviour parent, if it has
            // one, gets highlighted.
            if (PhysicsUtils.RaycastNonAlloc(
                new Ray(Character.ViewTransform.position, Character.ViewTransform.forward),
                m_HitDistance, out RaycastHit hit, m_HitMask, Character.Colliders, m_HitTriggers) )
            {
                CarPartBehaviour carPart = hit.collider.GetComponentInParent<CarPartBehaviour>();

                if (carPart != null)
                    carPart.HighlightBlockers();
            }
        }

        private void SetColliders(bool state)
        {
            foreach (Collider col in _colliders)
                col.enabled = state;
        }
    }
}
