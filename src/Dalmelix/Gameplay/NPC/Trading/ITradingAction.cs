/*
 * A trade operation run with the owning NpcTradingBehaviour and the trading character.
 */
using PolymindGames;

namespace Dalmelix.Gameplay.NPC.Trading
{
    public interface ITradingAction
    {
        void Trade(NpcTradingBehaviour owner, ICharacter character);
    }
}
