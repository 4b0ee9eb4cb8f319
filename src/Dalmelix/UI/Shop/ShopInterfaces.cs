/*
 * Declares the shop contracts. Filters test a ScriptableObject under a category, and a builder
 * produces a set of those filters. Shop items carry display data, a price and a lock state, and
 * SpawnPrefab creates a GameObject at a given position and rotation.
 */
using UnityEngine;

namespace Dalmelix.UI.Shop
{
    public interface IScriptableFilter
    {
        string Category { get; }
        bool IsValid(ScriptableObject item);
    }

    public interface IScriptableFiltersBuilder
    {
        System.Collections.Generic.IEnumerable<IScriptableFilter> Build();
    }

    public interface IShopItem
    {
        UniqueIdentifier UniqueID { get; }
        bool IsShopLocked { get; }
        string ShopName { get; }
        string ShopDescription { get; }
        int Price { get; }
        Sprite Icon { get; }
        bool IsDecoration { get; }

        GameObject SpawnPrefab(Vector3 position, Quaternion rotation);
    }
}
