/*
 * An internal FilterMode enum for cars or items, and a state switcher bound to a Grabbable. The
 * switcher takes a view, is validated against a parent, and saves its state as a list of object
 * arrays.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.Interactables.Outlines
{
    /// <summary>
    /// Has no access modifier, so it is internal to its assembly.
    /// </summary>
    enum FilterMode
    {
        Car,
        Item
    }

    public interface IGrabbableStateSwitcher
    {
        void Setup(Grabbable owner);
        void SetView(GameObject target);
        void Validate(GameObject parent);
        List<object[]> SaveState();
        void LoadState(List<object[]> data);
    }
}
