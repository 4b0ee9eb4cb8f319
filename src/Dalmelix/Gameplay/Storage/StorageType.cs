/*
 * Two enums: categories of stored things, and interaction states such as full, empty, open,
 * blocked or roof occupied.
 */
namespace Dalmelix.Gameplay.Storage
{
    public enum StorageType
    {
        /// <summary>
        /// None is 0, the default value of an unset StorageType field.
        /// </summary>
        None,
        Grabable,
        Holdable,
        Consumable,
        Tool,
        VehiclePart
    }

    public enum InteractionType
    {
        Full,
        Empty,
        Open,
        Blocked,
        Holdable,
        RoofOccupied,
        Grabable
    }
}
