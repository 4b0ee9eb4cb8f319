/*
 * Character module with a settable active flag and a Slur call.
 */
using PolymindGames;

namespace Dalmelix.Player
{
	public interface ISlursModule : ICharacterModule
	{
		bool IsActive { get; set; }
    	void Slur();
    }
}
