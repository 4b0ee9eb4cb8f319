namespace Dalmelix.Interactables
{
    /// <summary>
    /// Wrench: turns the nut under the view while held (primary tightens, secondary loosens).
    /// </summary>
    public class ToolWrench : InteractableWorkshopTool
    {
    }
}
