/*
 * Reports the condition when the car fluid container with the chosen identifier gets a tool
 * inserted or removed, as picked by the mode. OnCarSetup subscribes to the structure module's
 * container register and unregister events, and adopts a container that is already registered.
 * OnFluidContainerRegistered then hooks that container's ToolInserted and ToolRemoved events. Each
 * handler calls ValidateState, which reads the container's current Tool rather than the event
 * argument. OnTriggerDisabled removes both layers of subscription and clears the cached
 * references.
 */
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Car Fluid Container Hose [Inserted-Removed]")]
    public class CarFluidHoseConditionTrigger : BaseCarConditionTrigger
    {
        /// <summary>
        /// Picks which tool state satisfies the condition: HoseInserted needs a non-null Tool,
        /// HoseRemoved needs Tool to be null.
        /// </summary>
        private enum Mode
        {
            HoseInserted,
            HoseRemoved
        }

        [SerializeField] private CarFluidIdentifier _fluidIdentifier;
        [SerializeField] private Mode _mode;

        private ICarStructureModule _carStructureModule;
        private CarFluidContainer _fluidContainer;

        protected override void OnCarSetup()
        {
            Car.GetModule(out _carStructureModule);
            _carStructureModule.OnFluidContainerRegistered += OnFluidContainerRegistered;
            _carStructureModule.OnFluidContainerUnregistered += OnFluidContainerUnregistered;

            // A container registered before setup raises no registration event, so it is adopted
            // here; otherwise the trigger would wait for a re-registration.
            if (_carStructureModule.TryGetFluid(_fluidIdentifier, out var container))
            {
                OnFluidContainerRegistered(container);
            }
        }

        public override void OnTriggerDisabled()
        {
            if (_carStructureModule != null)
            {
                _carStructureModule.OnFluidContainerRegistered -= OnFluidContainerRegistered;
                _carStructureModule.OnFluidContainerUnregistered -= OnFluidContainerUnregistered;
            }

            if (_fluidContainer != null)
            {
                _fluidContainer.ToolInserted -= OnHoseInserted;
                _fluidContainer.ToolRemoved -= OnHoseRemoved;
            }

            _carStructureModule = null;
            _fluidContainer = null;
        }

        private void OnFluidContainerRegistered(CarFluidContainer container)
        {
            // Without this check, registering the same container again would add the handlers a
            // second time and double every callback.
            if (_fluidContainer == container)
            {
                return;
            }

            // Handlers on the previous container are dropped only when the new container's
            // identifier matches.
            if (_fluidContainer != null && container.Identifier == _fluidIdentifier)
            {
                _fluidContainer.ToolInserted -= OnHoseInserted;
                _fluidContainer.ToolRemoved -= OnHoseRemoved;
            }

            if (container.Identifier == _fluidIdentifier)
            {
                _fluidContainer = container;
                _fluidContainer.ToolInserted += OnHoseInserted;
                _fluidContainer.ToolRemoved += OnHoseRemoved;
            }

            // Runs even when the identifier did not match, and then checks the container held
            // before, if there is one.
            ValidateState();
        }

        /// <summary>
        /// Reads Tool at call time, so every caller gets the same result; with no container adopted
        /// it does nothing.
        /// </summary>
        private void ValidateState()
        {
            if (_fluidContainer == null)
            {
                return;
            }

            switch (_mode)
            {
                case Mode.HoseInserted:
                    {
                        if (_fluidContainer.Tool != null)
                        {
                            OnConditionMeet();
                        }
                        break;
                    }

                case Mode.HoseRemoved:
                    {
                        if (_fluidContainer.Tool == null)
                        {
                            OnConditionMeet();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Only re-checks the container already held; the unregistered container is not compared or
        /// released here.
        /// </summary>
        private void OnFluidContainerUnregistered(CarFluidContainer container)
        {
            ValidateState();
        }

        private void OnHoseInserted(Player.Holdable tool)
        {
            ValidateState();
        }

        private void OnHoseRemoved(Player.Holdable tool)
        {
            ValidateState();
        }
    }
}
