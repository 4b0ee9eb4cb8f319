namespace Dalmelix.UI.Interaction
{
    /// <summary>
    /// Display info of a tool or tool-like interactable (title and icon shown while hovered or held).
    /// </summary>
    public interface IToolInteractionDisplayInfo : IInteractionDisplayInfo
    {
    }
}
