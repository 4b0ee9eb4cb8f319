/*
 * Meets a condition when the cap of one chosen fluid container on the watched car is opened or
 * closed, as _mode asks. After the base class finds the car, the trigger listens to the car's
 * structure module so it can follow that container even if it is registered or removed later. The
 * tracked container is marked as a quest item while it is followed.
 */
using UnityEngine;
using Dalmelix.Vehicles;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Car Cap Interacted [Open-Closed]")]
    public class CarCapInteractedConditionTrigger : BaseCarConditionTrigger
    {
        [SerializeField] private CarFluidIdentifier _fluidIdentifier;
        [SerializeField] private Mode _mode;

        private CarFluidContainer _fluidContainer;
        private ICarStructureModule _structureModule;

        public override void OnTriggerDisabled()
        {
            if (_structureModule != null)
            {
                _structureModule.OnFluidContainerRegistered -= OnFluidRegistered;
                _structureModule.OnFluidContainerUnregistered -= OnFluidUnregistered;
            }

            if(_fluidContainer != null)
            {
                _fluidContainer.OnCapStateChanged -= OnCapToggled;
            }

            _fluidContainer = null;
            _structureModule = null;
        }

        protected override void OnCarSetup()
        {
            // Registration events are hooked before the lookup so a container added afterwards is
            // still picked up.
            if(Car.TryGetModule(out _structureModule))
            {
                _structureModule.OnFluidContainerRegistered += OnFluidRegistered;
                _structureModule.OnFluidContainerUnregistered += OnFluidUnregistered;  
                
                if(_structureModule.TryGetFluid(_fluidIdentifier, out _fluidContainer))
                {
                    SetupContainer(_fluidContainer);
                }
            }
        }

        private void SetupContainer(CarFluidContainer fluidContainer)
        {
            _fluidContainer = fluidContainer;
            _fluidContainer.OnCapStateChanged += OnCapToggled;
            MarkAsQuestItem(_fluidContainer);
        }

        private void OnFluidRegistered(CarFluidContainer container)
        {
            if (container.Identifier == _fluidIdentifier)
            {
                SetupContainer(container);
            }
        }

        private void OnFluidUnregistered(CarFluidContainer container)
        {
            // Only the tracked container is released; its highlight is removed, and a later
            // re-registration sets it up again through OnFluidRegistered.
            if (_fluidContainer == container)
            {
                _fluidContainer.OnCapStateChanged -= OnCapToggled;
                ClearMarkedItem(_fluidContainer);
                _fluidContainer = null;
            }
        }

        private void OnCapToggled(bool state)
        {
            // A true cap state satisfies Open mode and a false one Close mode; the other
            // transition is ignored.
            if (_mode == Mode.Open && state)
            {
                OnConditionMeet();
                ClearMarkedItems();
            }

            if (_mode == Mode.Close && !state)
            {
                OnConditionMeet();
                ClearMarkedItems();
            }
        }

        /// <summary>
        /// Which cap transition the Inspector setting waits for.
        /// </summary>
        private enum Mode
        {
            Open,
            Close
        }
    }
}
