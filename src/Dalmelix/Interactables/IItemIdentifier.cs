/*
 * Component that lists item definitions by id reference. Has checks a definition either directly
 * or through its id reference.
 */
using System.Collections.Generic;
using PolymindGames;
using PolymindGames.InventorySystem;

namespace Dalmelix.Interactables
{
    public interface IItemIdentifier : IBehaviour
    {
        IEnumerable<DataIdReference<ItemDefinition>> Definitions { get; }
        /// <summary>
        /// Both Has overloads carry explicit public modifiers, which interface members allow.
        /// </summary>
        public bool Has(ItemDefinition definition);
        public bool Has(DataIdReference<ItemDefinition> definition);
    }
}
