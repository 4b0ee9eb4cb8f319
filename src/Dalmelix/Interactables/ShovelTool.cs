/*
 * Lets the shovel carry one load of material. The load can be set with Fill and thrown to the
 * ground as a new pile. A hovered interactable takes precedence: while one is targeted, a press is
 * passed to it once through the base Use. With nothing targeted and a load carried, a press casts
 * the view ray at the ground within _throwDistance, clears the load and spawns the material's pile
 * prefab with an amount of 1 at the hit point. SetMaterial keeps exactly the current material's
 * view visible.
 */
using System;
using System.Collections.Generic;
using PolymindGames;
using PolymindGames.InputSystem.Behaviours;
using PolymindGames.WieldableSystem;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// Shovel: digs one unit from a pile into its blade, and throws it onto a pile of the same
    /// material or, aimed at the ground, into a new pile.
    /// </summary>
    public class ShovelTool : InteractableWorkshopTool
    {
        [Serializable]
        public class ShovelMaterial
        {
            /// <summary>
            /// Fill looks up an entry by comparing against this config, and the entry's View is
            /// shown while it is carried.
            /// </summary>
            public DiggingMaterialConfig MaterialConfig;
            public GameObject View;
            public DiggableMaterialPile PilePrefab;
        }

        [Header("Shovel")]
        [SerializeField] private List<ShovelMaterial> _materials = new();
        [SerializeField] private float _throwDistance = 3f;
        [SerializeField] private LayerMask _groundMask = ~0;

        /// <summary>
        /// Null means the blade is empty.
        /// </summary>
        public ShovelMaterial OnShovelMaterial { get; private set; }
        public bool HasMaterial => OnShovelMaterial != null;

        public event UnityAction OnDig;
        public event UnityAction OnThrow;

        protected override void Awake()
        {
            base.Awake();

            // All material views start hidden, so none is visible before the first Fill.
            foreach (var material in _materials)
            {
                if (material.View != null)
                    material.View.SetActive(false);
            }
        }

        public void Fill(DiggingMaterialConfig config)
        {
            // A config with no entry in _materials is ignored and raises no OnDig.
            var material = _materials.Find(m => m.MaterialConfig == config);
            if (material == null)
                return;

            // There is no check for an existing load, so Fill replaces any material already on the
            // blade.
            SetMaterial(material);
            OnDig?.Invoke();
        }

        public void Throw()
        {
            if (!HasMaterial)
                return;

            SetMaterial(null);
            OnThrow?.Invoke();
        }

        public override bool Use(UsePhase usePhase, UseAction useAction)
        {
            // While a target is hovered, only the Start phase reaches the base Use. This gives one
            // use per press instead of one per frame.
            if (m_Interactable != null)
                return usePhase == UsePhase.Start && base.Use(usePhase, useAction);

            if (!IsEquipped || UseBlocker.IsBlocked || usePhase != UsePhase.Start || !HasMaterial)
                return false;

            var view = Character.ViewTransform;
            // Triggers are ignored, and a miss returns false while keeping the load on the blade.
            if (!Physics.Raycast(view.position, view.forward, out var hit, _throwDistance, _groundMask, QueryTriggerInteraction.Ignore))
                return false;

            // The prefab is read before Throw, because Throw sets OnShovelMaterial to null.
            var pilePrefab = OnShovelMaterial.PilePrefab;
            Throw();

            if (pilePrefab != null)
            {
                var pile = Instantiate(pilePrefab, hit.point, Quaternion.identity);
                pile.SetAmount(1);
            }

            // A throw also holds back dropping, like a normal use does.
            _dropCooldown.Consume();
            return true;
        }

        private void SetMaterial(ShovelMaterial material)
        {
            // The old view is hidden before the new material is assigned, so switching materials
            // never leaves two views visible.
            if (OnShovelMaterial?.View != null)
                OnShovelMaterial.View.SetActive(false);

            OnShovelMaterial = material;

            if (OnShovelMaterial?.View != null)
                OnShovelMaterial.View.SetActive(true);
        }
    }
}
