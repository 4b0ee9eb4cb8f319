/*
 * Gameplay manager that invokes a gameplay event chosen by its UniqueIdentifierSO, the same
 * identifier type IGameplayEvent exposes.
 */
using Dalmelix.Jobs;
using Dalmelix.Quests;
using Dalmelix.UI.Shop;
using PolymindGames.InventorySystem;
using Sirenix.OdinInspector;
using Toolbox;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Managers
{
    public interface IGameplayEventsManager : IGameplayManager
    {
        void Invoke(UniqueIdentifierSO eventID);
    }
}
