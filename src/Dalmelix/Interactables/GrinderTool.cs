/*
 * A grinder that paints only while a disc sits in its slot, passing each hit and miss on to that
 * disc. Slot events wire the disc's mask, particles and grinding sound into the tool when a disc
 * is attached, clear them on detach, and then relay DiscAttached or DiscDetached. During use, the
 * disc's own interaction is switched off and its stroke is reset at the start and at the end. A
 * disc can be swapped in only while the rotator is stopped.
 */
using Dalmelix.Audio;
using Dalmelix.Interactables.Slots;
using Dalmelix.Vehicles;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    public class GrinderTool : DecalsPaintingTool
    {
        public UnityAction DiscAttached { get; set; }
        public UnityAction DiscDetached { get; set; }

        /// <summary>
        /// Painting needs both the base conditions and a fitted disc.
        /// </summary>
        public override bool CanPaint => base.CanPaint && HasDisc;

        public bool HasDisc => _grinderDiscSlot.IsOccupied;
        public GrinderDisc Disc => _grinderDiscSlot.Inserted as GrinderDisc;

        [SerializeField]
        private ItemSlot _grinderDiscSlot;
        [SerializeField]
        private ToolVFX _vfx;
        [SerializeField]
        private WorkshopToolAudio _audio;
        [SerializeField]
        private ToolRotator _rotator;
        [Header("Messages")]
        [SerializeField]
        private UnityEngine.Localization.LocalizedString _lackOfDiscMessage;

        private void OnEnable()
        {
            // These subscriptions are paired with OnDisable, so a disabled tool does not react to
            // slot changes.
            _grinderDiscSlot.Attached += OnDiscAttached;
            _grinderDiscSlot.Detached += OnDiscDetached;
        }

        private void OnDisable()
        {
            _grinderDiscSlot.Attached -= OnDiscAttached;
            _grinderDiscSlot.Detached -= OnDiscDetached;
        }

        public override bool CanBeUsed(RaycastHit hitInfo)
        {
            return HasDisc && base.CanBeUsed(hitInfo);
        }

        public override void HandleUseStart()
        {
            base.HandleUseStart();

            if (HasDisc)
            {
                // The disc cannot be interacted with while in use; HandleUseFinished re-enables
                // it.
                Disc.InteractionEnabled = false;
                Disc.UseStart();
            }
            else
            {
                MessagesDisplayer.PushMessage(_lackOfDiscMessage.GetLocalizedString(), MessageType.Warning);
            }
        }

        public override void HandleUseFinished()
        {
            base.HandleUseFinished();

            if (HasDisc)
            {
                Disc.InteractionEnabled = true;
                // Resets the disc's stroke tracking so the next use does not draw a line from the
                // last hit of this one.
                Disc.UseStart();
            }
        }

        protected override void Paint(RaycastHit hitInfo)
        {
            if (HasDisc)
            {
                Disc.Paint(this, hitInfo);

                // Car parts that are hit also receive the tool through OnToolUsed.
                if (hitInfo.collider.TryGetComponent<PaintableCarElement>(out var element))
                {
                    element.OnToolUsed(this);
                }
            }
        }

        public override void HandleHitMiss()
        {
            if (HasDisc)
            {
                Disc.HandleMiss();
            }
        }

        private void OnDiscAttached(IGrabbable grabbable)
        {
            // The disc is read back through the slot, so the slot must already hold it when
            // Attached fires.
            PaintLayerMask = Disc.MaskProperty;

            _vfx.Set(Disc.Particles);
            _audio.SetSnapAudio(Disc.GrindingAudio.Enabled ? Disc.GrindingAudio.Value : null);

            DiscAttached?.Invoke();
        }

        private void OnDiscDetached(IGrabbable grabbable)
        {
            _vfx.Set(null);
            _audio.SetSnapAudio(null);

            DiscDetached?.Invoke();
        }

        public void EquipDisc(GrinderDisc grinderDisc)
        {
            // A disc can be fitted only while the rotator is at rest; a spinning grinder ignores
            // the request.
            if (!Mathf.Approximately(0f, _rotator.NormalizedRotationSpeed))
            {
                return;
            }

            // Any current disc is detached first, so the slot holds one disc at a time.
            if (HasDisc)
            {
                _grinderDiscSlot.Detach();
            }

            _grinderDiscSlot.Attach(grinderDisc);
        }
    }
}
