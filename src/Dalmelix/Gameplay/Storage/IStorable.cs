/*
 * A storable entry that supplies a unique string id, a localized name and description, and an icon
 * sprite.
 */
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.Gameplay.Storage
{
    public interface IStorable
    {
        string GetUniqueId();
        LocalizedString GetName();
        LocalizedString GetDescription();
        Sprite GetIcon();
    }
}
