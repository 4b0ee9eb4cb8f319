/*
 * Base for gameplay managers: a component with a Setup call.
 */
namespace Dalmelix.Managers
{
    public interface IGameplayManager : IBehaviour
    {
        public void Setup();
    }
}
