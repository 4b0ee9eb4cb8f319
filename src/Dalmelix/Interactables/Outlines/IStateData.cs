/*
 * One toggleable state of a Grabbable, with a validity flag, validation against a parent, and
 * saving and loading into a list of object arrays supplied by the caller.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.Interactables.Outlines
{
    public interface IStateData
    {
        bool IsValid { get; }
        void Setup(Grabbable grabbable);
        void SetState(bool enabled);
        void SaveState(List<object[]> saveData);
        void LoadState(List<object[]> saveData);
        void Validate(GameObject parent);
    }
}
