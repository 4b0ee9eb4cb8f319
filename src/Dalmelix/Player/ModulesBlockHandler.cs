using PolymindGames;
using UnityEngine.Events;

namespace Dalmelix.Player
{
    /// <summary>
    /// Broadcasts block requests; each module decides from the exceptions whether it is affected.
    /// </summary>
    public class ModulesBlockHandler : CharacterBehaviour, IModulesBlockHandler
    {
        public event UnityAction<bool, ICharacterModule[]> onBlockModule;

        public void BlockModules(bool block, params ICharacterModule[] exceptions)
        {
            onBlockModule?.Invoke(block, exceptions ?? new ICharacterModule[0]);
        }
    }
}
