/*
 * Adds no members; it behaves exactly as its base class.
 */
namespace Dalmelix.Interactables
{
	public class WashableDoors : CoverablePaintableBehaviour
	{
	}
}
