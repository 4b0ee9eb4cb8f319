/*
 * A slot dependency on another car part that fails while that part is flagged as needing
 * demounting but is still attached to a car; blink feedback is delegated to the part.
 */
namespace Dalmelix.Vehicles
{
    public class CarPartDependency : ISlotDependency
    {
        public CarPartBehaviour CarPart;
        public bool IsDemounted;

        public CarPartDependency(CarPartBehaviour carPart, bool isDemounted)
        {
            CarPart = carPart;
            IsDemounted = isDemounted;
        }

        public virtual bool IsValid(CarPartSlot parent)
        {
            if (IsDemounted && CarPart.IsCarAttached)
                return false;

            return true;
        }

        public void BlinkBlocking(CarPartSlot parent)
        {
            CarPart.BlinkBlocking();
        }

        public void DisablePreview(CarPartSlot parent)
        {
        }
    }
}
