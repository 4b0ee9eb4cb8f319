/*
 * Declares a single warning message string that an object exposes for display.
 */
namespace Dalmelix.UI.Interaction
{
	public interface IWarningMessageDisplayInfo
	{
	    string WarningMessage { get; }
	}
}
