/*
 * Declares a randomizer that returns the next T, and a contract exposing an integer Weight.
 */
namespace MELRALIX.Utility
{
	public interface ICollectionRandomizer<T>
	{
	    T Next();
	}
	
    public interface IWeight
    {
        int Weight { get; }
    }
}
