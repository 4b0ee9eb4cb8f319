/*
 * Internal enum choosing the Occupied or Empty mode for a car slot condition.
 */
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
	internal enum CarSlotConditionMode
	{
		Occupied,
		Empty
	}
}
