/*
 * Applies a registration plate material to a list of mesh renderers and registers itself with the
 * plate module of the car it belongs to. The owning car comes either from a car part, through its
 * car-bound event, or directly from a car once that car is initialized. Changing cars first
 * unregisters the plate from the previous module. On Start the configured default plate is applied
 * unless DefaultInitialized was already set. After that, the plate module pushes materials to
 * every registered plate through SetPlates.
 */
using System.Collections;
using System.Collections.Generic;
using MELRALIX;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Vehicles
{
    public class RegistrationPlate : MonoBehaviour
    {
        [SerializeField] private Car                      _ownerCar;
        [SerializeField] private CarPartBehaviour         _ownerCarPart;
        [SerializeField] [ValueDropdown(nameof(GetRegistrationsDropdown))]
        private int _defaultRegistration = -1;
            
        [SerializeField] private List<MeshRenderer> _renderers;

        private Car m_Car;
        private ICarRegistrationPlateModule m_RegistrationsModule;

        /// <summary>
        /// If this is already true when Start runs, the default plate is not applied.
        /// </summary>
        public bool DefaultInitialized { get; set; }
        public int ActiveRegistrationIndex { get; set; }

        //- METHODS --------------

        //Initialization

        private void OnEnable()
        {
            if (_ownerCarPart != null)
            {
                _ownerCarPart.CarBinded += this.OnCarBinded;

                if ( _ownerCarPart.Car != null)
                {
                    // A part that is already bound to a car is handled now instead of waiting for
                    // the event.
                    this.OnCarBinded(_ownerCarPart.Car);
                }
            }
            
            if (_ownerCar != null)
            {
                _ownerCar.OnInitialized += this.OnCarInitialized;

                if (_ownerCar.IsInitialized)
                {
                    this.OnCarInitialized();
                }
            }
        }
        
        private void OnDisable() 
        {
            if (_ownerCarPart != null)
            {
                _ownerCarPart.CarBinded -= this.OnCarBinded;
            }
            
            if (_ownerCar != null)
            {
                _ownerCar.OnInitialized -= this.OnCarInitialized;
            }
            
            // Leaves the module, so it stops pushing materials to a disabled plate.
            m_RegistrationsModule?.UnregisterPlate(this);
            m_Car = null;
            m_RegistrationsModule = null;
        }
        private void Start()
        {
            if (DefaultInitialized == false)
            {
                DefaultInitialized = true;
                SetPlates(_defaultRegistration);
            }
        }

        private void OnCarInitialized()
        {
            this.OnCarBinded(_ownerCar);
        }

        //Callbacks
        private void OnCarBinded(Car car)
        {
            if (m_Car != null)
            {
                m_RegistrationsModule?.UnregisterPlate(this);
                m_RegistrationsModule = null;
            }
            
            m_Car = car;
            
            // Unity's bool check also rejects a destroyed car; a null car leaves the plate
            // unregistered.
            if (m_Car)
            {
                m_Car.GetModule(out m_RegistrationsModule);
                m_RegistrationsModule.RegisterPlate(this);
            }
        }

        //Methods
        public void SetPlates(RegistrationPlateConfig config)
        {
            Material plateMaterial = config.GetPlatesMaterial();
            // The recorded index is the material's position in the database plate list.
            ActiveRegistrationIndex = Game.Instance.Database.RegistrationPlates.List.IndexOf(plateMaterial);

            SetPlateMaterial(plateMaterial);
        }

        public void SetPlates(int index)
        {
            if(index < 0) return;
            ActiveRegistrationIndex = index;
            
            Material plateMaterial = Game.Instance.Database.RegistrationPlates.List.GetSafe(index);
            SetPlateMaterial(plateMaterial);
        }

        private void SetPlateMaterial(Material material)
        {
            foreach (MeshRenderer meshRenderer in _renderers)
            {
                if (meshRenderer)
                {
                    Material[] materials = meshRenderer.sharedMaterials;
                    // Only the second material slot is replaced, so each renderer needs at least
                    // two materials. The array is copied, edited and assigned back because
                    // sharedMaterials returns a copy.
                    materials[1] = material;
                    meshRenderer.sharedMaterials = materials;   
                }
            }
        }

        #region GUI
        [Button]
        private IEnumerable GetRegistrationsDropdown()
        {
            ValueDropdownList<int> result = new ValueDropdownList<int>()
            {
                { "None", -1 }
            };
            return result;
        }

        private void RefreshRenderers()
        {
            _renderers = new List<MeshRenderer>();
            // Collects the mesh renderers on this object and its children.
            GetComponentsInChildren<MeshRenderer>(_renderers);
        }
        #endregion
    }
}
