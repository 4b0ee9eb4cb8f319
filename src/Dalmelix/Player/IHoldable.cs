/*
 * Object a holding module can grab. It reports whether it can be dropped, takes hover and interact
 * calls with the character, and is told when grabbing starts and stops.
 */
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Player
{
    public interface IHoldable
    {
        bool CanBeDropped();

        event UnityAction onInteracted;
        
        void OnHoverStart(ICharacter character);
        void OnHoverEnd(ICharacter character);
        void OnInteract(ICharacter character);

        void OnGrab(IHoldingModule holding);
        void OnStopGrab();

        /// <summary>
        /// These lowercase names match MonoBehaviour's own properties, so a component implements
        /// them with no extra code.
        /// </summary>
        GameObject gameObject { get; }
        Transform transform { get; }
    }
}
