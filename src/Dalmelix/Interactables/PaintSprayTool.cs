/*
 * Adds a paint supply, a shake action and an adjustable spray size to a decal painting tool.
 * Painting is allowed only while paint remains, and each painted frame drains paint in proportion
 * to the spray size. The secondary button is taken over for shaking, and every other input goes to
 * the base tool. A RefillToolContainer refills the can through Add, up to the amount
 * MaxRefillAmount reports.
 */
using Dalmelix.UI.Interaction;
using MELRALIX;
using PolymindGames;
using PolymindGames.InputSystem.Behaviours;
using PolymindGames.InventorySystem;
using PolymindGames.WieldableSystem;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// Spray can: paints while its paint lasts, is shaken with the secondary action, has a spray
    /// size within a range, and is refilled from a matching container.
    /// </summary>
    public class PaintSprayTool : DecalsPaintingTool, IRefillableTool, IDurableToolDisplayInfo
    {
        [SerializeField] private ToolDurability m_Durability = new();
        [SerializeField] private DataIdReference<ItemDefinition> m_Content;
        [SerializeField] private float m_MaxRefillAmount = 100f;
        [SerializeField] private Vector2 m_SizeRange = new Vector2(0.5f, 2f);
        /// <summary>
        /// Spray size. SetSize keeps it inside m_SizeRange, and it scales both the decal call and
        /// the paint drain.
        /// </summary>
        [SerializeField] private float m_Size = 1f;

        public float Size => m_Size;
        public DataIdReference<ItemDefinition> Content => m_Content;
        /// <summary>
        /// The refill is limited by both the per-refill cap and the free space. With a total of
        /// 100, 30 left and a cap of 100, the result is 70.
        /// </summary>
        public float MaxRefillAmount => Mathf.Min(m_MaxRefillAmount, m_Durability.TotalDurability - m_Durability.Durability);
        public float Durability => m_Durability.Durability;
        public float MaximalDurability => m_Durability.TotalDurability;

        public override bool CanPaint => m_Durability.Has && base.CanPaint;

        public event UnityAction Shaking;
        public event UnityAction Refilled;

        /// <summary>
        /// With the default range, a size of 3 is stored as 2 and a size of 0.1 as 0.5.
        /// </summary>
        public void SetSize(float size) => m_Size = Mathf.Clamp(size, m_SizeRange.x, m_SizeRange.y);

        public void Add(float amount)
        {
            m_Durability.Add(amount);
            Refilled?.Invoke();
        }

        public override bool Use(UsePhase usePhase, UseAction useAction)
        {
            // The secondary button is consumed here in every phase and never reaches the base Use.
            // So the interactable target never receives AltUse from this tool.
            if (useAction == UseAction.Secondary && IsEquipped && !UseBlocker.IsBlocked)
            {
                // Only the press phases start a shake. Holding the button does not raise Shaking
                // again.
                if (usePhase == UsePhase.Start || usePhase == UsePhase.Started)
                    Shaking?.Invoke();

                return true;
            }

            return base.Use(usePhase, useAction);
        }

        protected override void Paint(RaycastHit hit)
        {
            base.Paint(hit);
            // The drain runs per frame and is scaled by size, delta time and the global
            // multiplier. At size 2 it empties twice as fast as at size 1.
            m_Durability.Consume(m_Durability.DegradationAmount * m_Size * Time.deltaTime * Game.Instance.Database.Settings.Drugs.ToolsDurabilityDegradationMultiplier);
        }
    }
}
