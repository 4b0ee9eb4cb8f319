/*
 * Outflow component: a FluidContainerTool can be connected to it, it reports whether one is
 * connected and whether fluid is flowing, and it exposes the outflow transform.
 */
using UnityEngine;

namespace Dalmelix.Interactables
{
    public interface IFlowingOutBehaviour : IBehaviour
    {
        bool HasConnectedContainer { get; }
        bool IsFlowing { get; }
        FluidContainerTool ConnectedContainer { get; }
        Transform FlowingOutPoint { get; }
        void ConnectContainer(FluidContainerTool container);
    }
}
