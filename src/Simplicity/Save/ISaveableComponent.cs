namespace Simplicity.Save 
{
    /// <summary>
    /// Defines the contract for components that support saving and loading of their state.
    /// </summary>
    public interface ISaveableComponent 
    {
        /// <summary>
        /// Returns the state of the component as a serializable object to be saved.
        /// </summary>
        object SaveMembers();

        /// <summary>
        /// Restores the component's state from the provided serialized data.
        /// </summary>
        void LoadMembers(object data);
    }
}
