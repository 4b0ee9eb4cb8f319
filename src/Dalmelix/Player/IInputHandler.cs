/*
 * Handles input for one UsePhase and returns a bool result.
 */
using PolymindGames.WieldableSystem;

namespace Dalmelix.Player
{
	public interface IInputHandler
	{
		bool HandleInput(UsePhase phase);
	}
}
