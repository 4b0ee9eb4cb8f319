/*
 * Chooses the filter that decides whether a grabbable's holders are active. Car parts get a rule
 * that also checks their car and slot, and any other grabbable needs only interaction enabled and
 * being inside a slot.
 */
using Dalmelix.Vehicles;

namespace Dalmelix.Interactables
{
    public static class GrabbableHoldersStateFiltersBuilder
    {
        public static IHolderStateFilter Build(Grabbable grabbable)
        {
            if (grabbable is CarPartBehaviour carPart)
                return new CarPartHolderStateFilter(carPart);

            return new GrabbableHolderStateFilter(grabbable);
        }

        internal class GrabbableHolderStateFilter : IHolderStateFilter
        {
            private readonly Grabbable _grabbable;

            public GrabbableHolderStateFilter(Grabbable grabbable)
            {
                _grabbable = grabbable;
            }

            public bool IsActive(IHolder holder)
            {
                return _grabbable.InteractionEnabled && _grabbable.IsInsideSlot;
            }
        }

        internal class CarPartHolderStateFilter : IHolderStateFilter
        {
            private readonly CarPartBehaviour _carPart;

            public CarPartHolderStateFilter(CarPartBehaviour carPart)
            {
                _carPart = carPart;
            }

            public bool IsActive(IHolder holder)
            {
                // Since && binds tighter than ||, the part is active when interaction is enabled
                // and either it is attached to a car whose slot is not blocked (and the car is
                // null or allows demounting parts), or it is not attached to a car but sits inside
                // a slot.
                return _carPart.InteractionEnabled && (
                    _carPart.IsCarAttached && _carPart.CarSlot.IsBlocked() == false &&
                    (_carPart.Car == null || _carPart.Car.HasInteraction(CarInteractions.CanPartsBeDemounted)) ||
                    _carPart.IsCarAttached == false && _carPart.IsInsideSlot);
            }
        }
    }
}
