/*
 * Adds a content supply to a decal painting tool. Painting is allowed only while content remains,
 * and each painted frame drains a fixed rate scaled by delta time and the global multiplier. Add
 * and MaxRefillAmount let a RefillToolContainer top the tool up. LoadState restores the saved
 * supply.
 */
using Dalmelix.UI.Interaction;
using MELRALIX;
using PolymindGames;
using PolymindGames.InventorySystem;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// Painting tool whose content runs out while it paints and is refilled from a matching
    /// RefillToolContainer.
    /// </summary>
    public class RefillableDecalsPaintingTool : DecalsPaintingTool, IRefillableTool, IDurableToolDisplayInfo
    {
        [SerializeField] private ToolDurability _durability = new();
        [SerializeField] private DataIdReference<ItemDefinition> _content;
        [SerializeField] private float _maxRefillAmount = 100f;

        public DataIdReference<ItemDefinition> Content => _content;
        /// <summary>
        /// The refill is the smaller of the per-refill cap and the free space. With a total of 100,
        /// 90 left and a cap of 100, the tool takes 10.
        /// </summary>
        public float MaxRefillAmount => Mathf.Min(_maxRefillAmount, _durability.TotalDurability - _durability.Durability);
        public float Durability => _durability.Durability;
        public float MaximalDurability => _durability.TotalDurability;

        /// <summary>
        /// At zero content this returns false before the base check, so painting stops.
        /// </summary>
        public override bool CanPaint => _durability.Has && base.CanPaint;

        public event UnityAction Refilled;

        public void Add(float amount)
        {
            // Add clamps at the total, so overfilling is lost rather than stored.
            _durability.Add(amount);
            Refilled?.Invoke();
        }

        public void LoadState(ToolDurability durability)
        {
            // A null argument keeps the current supply.
            if (durability != null)
                _durability = durability;
        }

        protected override void Paint(RaycastHit hit)
        {
            base.Paint(hit);
            // The drain depends on frame time, so holding the tool for one second removes
            // DegradationAmount times the multiplier.
            _durability.Consume(_durability.DegradationAmount * Time.deltaTime * Game.Instance.Database.Settings.Drugs.ToolsDurabilityDegradationMultiplier);
        }
    }
}
