/*
 * Wheel element exposing its SelectableUI and a Vector2 angle coverage.
 */
using PolymindGames.UISystem;
using UnityEngine;

namespace Dalmelix.UI
{
	public interface IWheelElement
	{
		SelectableUI Selectable { get; }
        Vector2 AngleCoverage { get; }
    }
}
