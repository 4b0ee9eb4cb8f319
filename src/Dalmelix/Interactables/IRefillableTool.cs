/*
 * Refillable tool: it holds an item definition as its content, exposes a maximum refill amount,
 * accepts added amounts and raises Refilled.
 */
using PolymindGames;
using PolymindGames.InventorySystem;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    public interface IRefillableTool
    {
        event UnityAction Refilled;
        DataIdReference<ItemDefinition> Content { get; }
        float MaxRefillAmount { get; }
        void Add(float amount);
    }
}
