/*
 * Exposes an assigned fluid container; HasContainer uses Unity's null check, so destroyed
 * containers read absent.
 */
using UnityEngine;
using Dalmelix.Interactables;
using Dalmelix.Vehicles;

public class FluidContainerBinder : MonoBehaviour, IFluidContainerBinder
{
    [SerializeField] private FluidContainerBehaviour _container;

    public bool HasContainer() => _container;
    public IFluidContainer GetContainer() => _container;
}
