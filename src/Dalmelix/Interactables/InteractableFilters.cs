/*
 * Holds small IInteractableFilter rules: scene checks (GameObject active state, car slot
 * occupancy, toggle states) and checks on what the character holds via IHoldingModule.
 * InteractableFilter combines them. Many ignore the interactable or character they are passed and
 * only read their serialized fields.
 */
using System.Collections.Generic;
using Dalmelix.Player;
using Dalmelix.Vehicles;
using PolymindGames;
using PolymindGames.InventorySystem;
using UnityEngine;

namespace Dalmelix.Interactables
{
    [System.Serializable]
    public class GameObjectEnabled : IInteractableFilter
    {
        [SerializeField] private GameObject m_Target;

        public bool IsValid(IInteractable interactable, ICharacter character)
        {
            // activeSelf ignores parents, so the target passes even when an inactive parent hides
            // it.
            return m_Target.activeSelf;
        }
    }
    
    [System.Serializable]
    public class GameObjectDisabled : IInteractableFilter
    {
        [SerializeField] private GameObject m_Target;

        public bool IsValid(IInteractable interactable, ICharacter character)
        {
            return !m_Target.activeSelf;
        }
    }
    
    [System.Serializable]
    public class CarSlotHasToBeEmpty : IInteractableFilter
    {
        [SerializeField] private CarPartSlot m_Slot;
        
        public bool IsValid(IInteractable interactable, ICharacter character)
        {
            // Looks only at the one serialized slot, never at the interactable being tested.
            return !m_Slot.IsOccupied;
        }
    }
    
    [System.Serializable]
    public class CarSlotHasToBeOccupied : IInteractableFilter
    {
        [SerializeField] private CarPartSlot m_Slot;
        
        public bool IsValid(IInteractable interactable, ICharacter character)
        {
            return m_Slot.IsOccupied;
        }
    }

    [System.Serializable]
    public class GrabbableHasToBeInsideSlot : IInteractableFilter
    {
        public bool IsValid(IInteractable interactable, ICharacter character)
        {
            // Objects without an IGrabbable pass; only a grabbable that is not inside a slot
            // fails.
            return !interactable.gameObject.TryGetComponent<IGrabbable>(out var grabbable) || grabbable.IsInsideSlot;
        }
    }
    
    [System.Serializable]
    public class CarSlotHasToBeDisabled : IInteractableFilter
    {
        public List<CarSlotIdentifier> _slots = new List<CarSlotIdentifier>();

        public bool IsValid(IInteractable interactable, ICharacter character)
        {
            // Objects that are not car parts are not restricted and pass.
            CarPartBehaviour ctx = interactable.gameObject.GetComponent<CarPartBehaviour>();
            if (ctx == null) {
                return true;
            }
            
            Car car = ctx.Car;
            if (car == null) {
                // A car part not attached to a Car fails.
                return false;
            }
            
            car.TryGetModule(out ICarStructureModule carStructure);

            // Each listed slot must exist on the car. A slot fails the check only if it is
            // occupied by a part whose Interactable exists and is active, so empty slots and parts
            // without an Interactable pass, as does an empty list.
            foreach (CarSlotIdentifier slotId in _slots) {
                if (!carStructure.TryGetSlot(slotId, out CarPartSlot slot)) {
                    return false;
                }

                if (slot.IsOccupied && (bool)slot.CarPart.Interactable && slot.CarPart.Interactable.IsActive) {
                    return false;
                }
            }

            return true;
        }
    }
    
    [System.Serializable]
    public class CarSlotHasToBeEnabled : IInteractableFilter
    {
        public List<CarSlotIdentifier> _slots = new List<CarSlotIdentifier>();

        public bool IsValid(IInteractable interactable, ICharacter character)
        {
            CarPartBehaviour carPart = null;
            ICarComponent car = null;
            // The second lookup runs only when no CarPartBehaviour is found, so the car comes from
            // the part first, else from the ICarComponent.
            if (!interactable.gameObject.TryGetComponent(out carPart) && !interactable.gameObject.TryGetComponent(out car))
            {
                return true;
            }
            
            Car car_ = carPart ? carPart.Car : car?.Car;
            if (car_ == null) {
                return false;
            }
            
            car_.TryGetModule(out ICarStructureModule carStructure);

            foreach (CarSlotIdentifier slotId in _slots) {
                if (!carStructure.TryGetSlot(slotId, out CarPartSlot slot)) {
                    return false;
                }

                // Mirror of CarSlotHasToBeDisabled: an occupied slot whose part has an inactive
                // Interactable fails, and a slot missing from the car fails.
                if (slot.IsOccupied && (bool)slot.CarPart.Interactable && !slot.CarPart.Interactable.IsActive) {
                    return false;
                }
            }

            return true;
        }
    }

    [System.Serializable]
    public class HasToBeDisabled : IInteractableFilter
    {
        public List<ToggleInteractable> _interactables = new List<ToggleInteractable>();
        
        public bool IsValid(IInteractable interactable, ICharacter character)
        {
            // Every listed toggle must be inactive; an empty list passes.
            foreach (ToggleInteractable other in _interactables) {
                if (other.IsActive) {
                    return false;
                }
            }
            return true;
        }
    }
    
    [System.Serializable]
    public class HasToBeEnabled : IInteractableFilter
    {
        public List<ToggleInteractable> _interactables = new List<ToggleInteractable>();
        
        public bool IsValid(IInteractable interactable, ICharacter character)
        {
            // Every listed toggle must be active; an empty list passes.
            foreach (ToggleInteractable other in _interactables) {
                if (!other.IsActive) {
                    return false;
                }
            }
            return true;
        }
    }

    [System.Serializable]
    public class EmptyHandsFilter : IInteractableFilter
    {
        public bool IsValid(IInteractable interactable, ICharacter character)
        {
            // A character without a holding module fails as well.
            return character.TryGetModule(out IHoldingModule module) && !module.IsHolding;
        }
    }
    
    [System.Serializable]
    public class HoldingToolFilter : IInteractableFilter
    {
        [SerializeField, DataReferenceDetails(HasLabel = true, HasIcon = true)] 
        private DataIdReference<ItemDefinition> m_ItemDefinition;

        /// <summary>
        /// Parameterless constructor, leaving m_ItemDefinition at its default value.
        /// </summary>
        public HoldingToolFilter()
        {
            
        }
        
        public HoldingToolFilter(DataIdReference<ItemDefinition> mItemDefinition)
        {
            m_ItemDefinition = mItemDefinition;
        }

        public bool IsValid(IInteractable interactable, ICharacter character)
        {
            // Needs a holding module, a held object carrying an IItemIdentifier, and that
            // identifier matching the configured definition.
            return character.TryGetModule(out IHoldingModule module) && 
                   module.IsHolding && 
                   module.Holding.gameObject.TryGetComponent(out IItemIdentifier item) && 
                   item.Has(m_ItemDefinition);
        }
    }
    
    [System.Serializable]
    public class HoldingToolsGroupFilter : IInteractableFilter
    {
        [SerializeField] 
        private List<ItemDefinition> m_ItemDefinition;

        public bool IsValid(IInteractable interactable, ICharacter character)
        {
            if (character.TryGetModule(out IHoldingModule module) && 
                module.IsHolding && 
                module.Holding.gameObject.TryGetComponent(out IItemIdentifier item))
            {
                // Passes as soon as the held item matches any listed definition; an empty list, or
                // nothing held, fails.
                foreach (var itemDefinition in m_ItemDefinition)
                {
                    if (item.Has(itemDefinition))
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }
    }

    [System.Serializable]
    public class MounterCarPartFilter : IInteractableFilter
    {
        [SerializeField] 
        private CarPartBehaviour _carPart;

        public MounterCarPartFilter(CarPartBehaviour carPart)
        {
            _carPart = carPart;
        }
        
        public bool IsValid(IInteractable interactable, ICharacter character)
        {
            // Depends only on whether the given car part is mounted.
            return _carPart.HoldersModule.IsMounted();
        }
    }

    [System.Serializable]
    public class MixableFluidContainerFilter : IInteractableFilter
    {
        public bool IsValid(IInteractable interactable, ICharacter character)
        {
            IHoldingModule holdingModule = character.GetModule<IHoldingModule>();
            if (!holdingModule.IsHolding) {
                return false;
            }

            // The as cast makes every held object that is not a FluidContainerTool fail.
            FluidContainerTool holdingTool = holdingModule.Holding as FluidContainerTool;
            return holdingTool != null && holdingTool.IsMixable;
        }
    }
    
    [System.Serializable]
    public class HoldingContainerToolFilter : IInteractableFilter
    {
        public bool IsValid(IInteractable interactable, ICharacter character)
        {
            return character.TryGetModule(out IHoldingModule module) && module.IsHolding && module.Holding is ContainerTool;
        }
    }
    
    [System.Serializable]
    public class HasToBeDrinkableTool : IInteractableFilter
    {
        public bool IsValid(IInteractable interactable, ICharacter character)
        {
            if (character.TryGetModule(out IHoldingModule module) && module.IsHolding) 
            {
                FluidContainerTool holdingTool = module.Holding as FluidContainerTool;
                
                // The property pattern matches only a non-null FluidContainerTool whose
                // IsDrinkable is true.
                return holdingTool is { IsDrinkable: true };
            }
            return false;
        }
    }
}
