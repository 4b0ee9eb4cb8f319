namespace Dalmelix.Interactables
{
    /// <summary>
    /// A tool target that a ContainerTool collects from or pours into.
    /// </summary>
    public interface IContainerToolInteractable : IToolInteractable
    {
    }
}
