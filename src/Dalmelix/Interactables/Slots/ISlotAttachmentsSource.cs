/*
 * Maps a target GameObject to a Transform through Find.
 */
using UnityEngine;

namespace Dalmelix.Interactables.Slots
{
	public interface ISlotAttachmentsSource
	{
        Transform Find(GameObject target);
	}
}
