using System;
using PolymindGames;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// Interaction filter on grabbables: with AllowType on only grabbables pass, with it off
    /// everything but grabbables passes (so nothing else grabbable is hovered while one is held).
    /// </summary>
    [Serializable]
    public class GrabbableInteractionFilter : IInteractionFilter
    {
        public bool AllowType { get; set; } = true;

        public bool IsValid(IHoverable hoverable) => (hoverable is IGrabbable) == AllowType;
    }
}
