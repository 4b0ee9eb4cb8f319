/*
 * Decides, as a bool, whether trading is allowed for this owner and character.
 */
using PolymindGames;

namespace Dalmelix.Gameplay.NPC.Trading
{
    public interface ITradingFilter
    {
        bool IsValid(NpcTradingBehaviour owner, ICharacter character);
    }
}
