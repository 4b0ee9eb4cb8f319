/*
 * Declares the title and sprite an interaction exposes for display.
 */
namespace Dalmelix.UI.Interaction
{
	public interface IInteractionDisplayInfo
	{
	    string InteractTitle { get; }
	    UnityEngine.Sprite InteractIcon { get; }
	}
}
