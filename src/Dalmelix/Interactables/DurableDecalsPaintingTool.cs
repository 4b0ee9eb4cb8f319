/*
 * Adds wear to the painting tool: painting is refused once the durability is used up, and every
 * painted hit consumes some of it.
 */
using Dalmelix.UI.Interaction;
using MELRALIX;
using UnityEngine;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// Painting tool that wears while it paints and stops painting when worn out.
    /// </summary>
    public class DurableDecalsPaintingTool : DecalsPaintingTool, IDurableToolDisplayInfo
    {
        [SerializeField] private ToolDurability _durability = new();

        public float Durability => _durability.Durability;
        public float MaximalDurability => _durability.TotalDurability;

        public override bool CanPaint => _durability.Has && base.CanPaint;

        protected override void Paint(RaycastHit hit)
        {
            base.Paint(hit);
            // Wear is scaled by frame time and a game-wide multiplier, so it builds up per second
            // of painting rather than per hit.
            _durability.Consume(_durability.DegradationAmount * Time.deltaTime * Game.Instance.Database.Settings.Drugs.ToolsDurabilityDegradationMultiplier);
        }
    }
}
