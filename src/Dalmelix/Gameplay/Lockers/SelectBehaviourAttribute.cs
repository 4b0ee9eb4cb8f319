/*
 * Marker attribute with no members, applied to GameplayEventsListener's event listener field.
 */
using System;

namespace Dalmelix.Gameplay.Lockers
{
    public class SelectBehaviourAttribute : Attribute
    {
        
    }
}
