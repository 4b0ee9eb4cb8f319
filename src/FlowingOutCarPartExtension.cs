/*
 * Shows a flowing-out effect only while the car part sits in a slot whose object holds a fluid
 * container, and points the effect at that container.
 */
using UnityEngine;
using Dalmelix.Vehicles;
using Dalmelix.Interactables;

public class FlowingOutCarPartExtension : MonoBehaviour
{
    [SerializeField] private CarPartBehaviour _carPart;
    [SerializeField] private FlowingOutBehaviour _flowingOut;

    private void Awake()
    {
        // Hidden until an insertion finds a container.
        _flowingOut.gameObject.SetActive(false);
    }
    
    private void OnEnable()
    {
        _carPart.SlotInserted += OnSlotInserted;
        _carPart.SlotRemoved += OnSlotRemoved;
    }
    private void OnDisable()
    {
        _carPart.SlotInserted -= OnSlotInserted;
        _carPart.SlotRemoved -= OnSlotRemoved;
    }

    private void OnSlotInserted()
    {
        if (_carPart.Slot.gameObject.TryGetComponent(out IFluidContainerBinder binder))
        {
            // Slots without a binder or container leave the effect hidden.
            if (binder.HasContainer())
            {
                _flowingOut.gameObject.SetActive(true);
                _flowingOut.FluidContainer = binder.GetContainer();
            }
        }
    }
    private void OnSlotRemoved()
    {
        _flowingOut.gameObject.SetActive(false);
        _flowingOut.FluidContainer = null;
    }
}
