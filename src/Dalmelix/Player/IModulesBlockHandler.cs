using PolymindGames;
using UnityEngine.Events;

namespace Dalmelix.Player
{
    public interface IModulesBlockHandler : ICharacterModule
    {
        /// <summary>
        /// Asks every listening module to block or unblock itself; the listed exceptions keep working.
        /// </summary>
        void BlockModules(bool block, params ICharacterModule[] exceptions);

        event UnityAction<bool, ICharacterModule[]> onBlockModule;
    }
}
