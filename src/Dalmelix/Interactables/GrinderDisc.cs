/*
 * A grinding disc that can be picked up or fitted into a held grinder, and that paints a mask onto
 * surfaces as it wears down. GrinderTool calls Paint on each frame the disc hits a surface and
 * HandleMiss when it does not. Paint joins consecutive hits into a line so grinding leaves a
 * continuous stroke; UseStart, UseFinished and HandleMiss break that stroke. Each painted frame
 * consumes durability, and when it runs out the disc detaches, plays its destruction effects,
 * raises its events and destroys itself. The interaction list offers grabbing and, when the local
 * player holds a grinder, equipping.
 */
using Dalmelix.UI.Interaction;
using Dalmelix.Vehicles;
using PaintIn3D;
using PolymindGames;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Events;
using Dalmelix.Player;
using MELRALIX;
using Dalmelix.Interactables.Slots;

namespace Dalmelix.Interactables
{
    public class GrinderDisc : Grabbable, IHoverable, IInteractable, IToolInteractionDisplayInfo, IDurableToolDisplayInfo
    {
        public PaintableProperty MaskProperty => _maskProperty;
        public ParticleSystem Particles => _particles;
        public IEnumerable<CwPaintDecal> Decals => _decals;
        public ToggableAudioReference GrindingAudio => _grindingAudio;

        [SerializeField]
        private LocalizedString _title;
        [SerializeField]
        private Sprite _icon;
        /// <summary>
        /// Decals stamped on each painted frame; the LoadDecals button fills this list from child
        /// objects.
        /// </summary>
        [SerializeField]
        private List<CwPaintDecal> _decals = new();
        [SerializeField]
        private PaintableProperty _maskProperty;
        [SerializeField]
        private InteractionData _grabInteraction;
        [SerializeField]
        private InteractionData _equipInteraction;
        [SerializeField]
        private ToolDurability _durability;

        [Header("Audio")]
        [SerializeField]
        private ToggableAudioReference _destroyAudio;
        [SerializeField]
        private ToggableAudioReference _grindingAudio;

        [Header("VFX")]
        [SerializeField]
        private ParticleSystem _particles;
        [SerializeField]
        private ParticleSystem _destroyParticles;
        [SerializeField]
        private LocalizedString _destroyedMessage;

        public bool IsHoverable => InteractionEnabled;
        public string Title => !_title.IsEmpty ? _title.GetLocalizedString() : string.Empty;

        public string InteractTitle => Title;
        public Sprite InteractIcon => _icon;

        public virtual bool IsActive => InteractionEnabled;
        public float Durability => _durability.Durability;
        public float MaximalDurability => _durability.TotalDurability;
        public float HoldDuration => 0f;
        private DrugsConfiguration DrugsConfig => Game.Instance.Database.Settings.Drugs;

        public event UnityAction<ICharacter> HoverStarted;
        public event UnityAction<ICharacter> HoverEnded;
        public event UnityAction HoverableStateChanged;
        public event UnityAction<ICharacter> Interacted;
        public event UnityAction InteractionEnabledChanged;
        public event UnityAction Destroyed;

        private bool _isHovered;
        /// <summary>
        /// Together with _previousHit, remembers where the last painted frame landed so the next
        /// frame can draw a segment from it.
        /// </summary>
        private bool _hasPreviousHit;
        private Vector3 _previousHit;

        public IEnumerable<InteractionData> GetInteractions()
        {
            var interactions = new List<InteractionData>();
            var localPlayer = PolymindGames.Player.LocalPlayer;
            var grabbingHandler = localPlayer.GetModule<IGrabbingHandler>();

            // Grabbing needs both the disc's own flag and the player's grabbing handler to allow
            // it; equipping needs the local player to hold a GrinderTool.
            if (CanBeGrabbed && grabbingHandler.CanBeGrabbed(this))
            {
                interactions.Add(_grabInteraction);
            }

            if (IsInteractionEnabled(localPlayer))
            {
                interactions.Add(_equipInteraction);
            }

            return interactions;
        }

        public void Paint(GrinderTool tool, RaycastHit hitInfo)
        {
            // A worn-out disc paints nothing and consumes nothing.
            if (Durability <= 0f)
            {
                return;
            }

            foreach (var decal in _decals)
            {
                // Consecutive hits are joined by a line from the previous point to the current
                // one, while the first hit of a stroke stamps a single point; both face into the
                // surface along the reversed normal.
                if (_hasPreviousHit)
                {
                    decal.HandleHitLine
                        (
                        false, 0, 1f, 0, _previousHit,
                        hitInfo.point, Quaternion.LookRotation(-hitInfo.normal), true
                        );
                }
                else
                {
                    decal.HandleHitPoint
                    (
                    false, 0, 1f, 0, hitInfo.point,
                    Quaternion.LookRotation(-hitInfo.normal)
                    );
                }
            }

            _hasPreviousHit = true;
            _previousHit = hitInfo.point;

            // Wear scales with frame time and the game-wide multiplier: at 60 fps with a
            // multiplier of 2, each frame consumes about 0.033, so 10 durability lasts about 5 s
            // of grinding.
            _durability.Consume(Time.deltaTime * DrugsConfig.ToolsDurabilityDegradationMultiplier);

            if (!_durability.Has)
            {
                OnDiscUsed();
            }
        }

        public void HandleMiss()
        {
            // A miss breaks the stroke, so the next hit starts a new point instead of drawing a
            // line across the gap.
            _hasPreviousHit = false;
        }

        public void UseStart()
        {
            _hasPreviousHit = false;
        }

        public void UseFinished()
        {
            _hasPreviousHit = false;
        }

        private void OnDiscUsed()
        {
            // The disc is released from whatever slot holds it before the object is destroyed.
            if (Slot != null)
            {
                Slot.Detach();
            }

            // Destruction is scheduled rather than immediate, so the steps below still run on a
            // live object.
            Destroy(gameObject, 0.03f);

            if (_destroyAudio.Enabled)
            {
                _destroyAudio.Value.Play(Transform.position, false, 1f);
            }

            if (_destroyParticles)
            {
                VFX.ShowParticles(_destroyParticles, Transform.position, Transform.rotation);
            }

            HoverableStateChanged?.Invoke();
            Destroyed?.Invoke();

            // The warning message is formatted with the disc's title.
            MessagesDisplayer.PushMessage(_destroyedMessage.GetLocalizedString(Title), MessageType.Warning);
        }

        public void Destroy()
        {
            // Forced destruction empties durability first and then follows the normal worn-out
            // path.
            _durability.ConsumeAll();
            OnDiscUsed();
        }

        /// <summary>
        /// Editor button that replaces the decal list with every CwPaintDecal found on this object
        /// and its children.
        /// </summary>
        [Button(nameof(LoadDecals))]
        private void LoadDecals()
        {
            _decals = new List<CwPaintDecal>();
            GetComponentsInChildren(_decals);
        }
        
        public bool IsInteractionEnabled(ICharacter character)
        {
            // The character must be holding something, and that item must be a GrinderTool.
            return character.TryGetModule<IHoldingModule>(out var holdingModule) && holdingModule.IsHolding && holdingModule.Holding is GrinderTool;
        }
        
        public void OnInteract(ICharacter character)
        {
            if (!character.TryGetModule<IHoldingModule>(out var holdingModule) || !holdingModule.IsHolding) 
                return;
            
            // The grinder decides whether the disc is actually fitted; Interacted is raised after
            // the request either way.
            if (holdingModule.Holding is not GrinderTool grinderTool) return;
                
            grinderTool.EquipDisc(this);
                
            Interacted?.Invoke(character);
        }

        protected override void OnHoverStarted(ICharacter character)
        {
            HoverStarted?.Invoke(character);
        }

        protected override void OnHoverEnded(ICharacter character)
        {
            HoverEnded?.Invoke(character);
        }
    }
}
