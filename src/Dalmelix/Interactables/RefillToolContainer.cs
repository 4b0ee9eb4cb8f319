/*
 * Holds a supply of tool content that can be poured into a held tool or picked up.
 * HandleInteraction first looks for a refillable tool held by the character with the same content.
 * If it finds one, it moves the smaller of the tool's free space and the remaining stock into the
 * tool, then updates the fill visuals. Otherwise the interaction falls through to the base
 * holdable behaviour. The stock is a ToolDurability used as an amount, and UpdateView shows it as
 * a scaled fill object plus an empty marker.
 */
using Dalmelix.Player;
using PolymindGames;
using PolymindGames.InventorySystem;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// A stock of tool content (paint, oil): interacting with it while holding a refillable tool
    /// of the same content pours as much as the tool takes; otherwise it is picked up.
    /// </summary>
    public class RefillToolContainer : Holdable
    {
        [Header("Refill")]
        [SerializeField] private DataIdReference<ItemDefinition> _content;
        [SerializeField] private ToolDurability _durability = new();
        [SerializeField] private Transform _fillView;
        [SerializeField] private GameObject _emptyView;

        public float Amount => _durability.Durability;

        public event UnityAction<IRefillableTool> ToolRefilled;

        protected override void Awake()
        {
            base.Awake();
            // The visuals are synced to the serialized stock once at startup.
            UpdateView();
        }

        public override void HandleInteraction(ICharacter character)
        {
            if (TryGetHeldTool(character, out var tool))
            {
                // With 50 in stock and a tool that takes 70, 50 is poured and the container ends
                // empty. With 80 in stock, 70 is poured and 10 remains.
                float amount = Mathf.Min(tool.MaxRefillAmount, _durability.Durability);
                if (amount > 0f)
                {
                    _durability.Consume(amount);
                    tool.Add(amount);
                    UpdateView();
                    ToolRefilled?.Invoke(tool);
                }

                // A matching held tool always ends the interaction here, even when nothing was
                // poured, so the container is not picked up instead.
                return;
            }

            base.HandleInteraction(character);
        }

        public void UpdateView()
        {
            float fill = _durability.TotalDurability > 0f ? _durability.Durability / _durability.TotalDurability : 0f;

            if (_fillView != null)
            {
                var scale = _fillView.localScale;
                // The fill object's Y scale equals the remaining fraction, for example 0.25 when
                // 25 of 100 is left.
                scale.y = fill;
                _fillView.localScale = scale;
                // At zero the fill object is hidden and _emptyView is shown in its place.
                _fillView.gameObject.SetActive(fill > 0f);
            }

            if (_emptyView != null)
                _emptyView.SetActive(fill <= 0f);
        }

        private bool TryGetHeldTool(ICharacter character, out IRefillableTool tool)
        {
            tool = null;
            if (character == null || !character.TryGetModule<IHoldingModule>(out var holding) || !holding.IsHolding)
                return false;

            tool = holding.Holding as IRefillableTool;
            // Only a tool whose Content equals this container's content counts. Any other held
            // item leads to the pick-up path.
            return tool != null && tool.Content.Equals(_content);
        }
    }
}
