/*
 * Applies the starting look and settings of a newly placed car in a fixed order: body paint and
 * decals, then jack, configuration and plates, then possession availability. Start does nothing
 * while a save is loading, so saved state is not overwritten. If the car is not initialized yet,
 * Setup is subscribed to OnInitialized and removes itself when it runs, so it runs once.
 */
using Dalmelix.Managers;
using Dalmelix.Vehicles.Procedural;
using Dalmelix.Jobs;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Serialization;
using PolymindGames;
using PolymindGames.ProceduralMotion;


#pragma warning disable S1104

namespace Dalmelix.Vehicles
{
    public class CarSetuper : MonoBehaviour
    {
        [FormerlySerializedAs("_carBody")]
        [SerializeField] private BodySetuper _body;
        [FormerlySerializedAs("_carSettings")]
        [SerializeField] private SettingsSetuper _settings;
        [SerializeField] private DrivingSetuper _driving;

        private Car _car;

        private void Start()
        {
           // Read before the loading check, so _car is assigned even when setup is skipped.
           _car = GetComponent<Car>();

            if (GameplayManager.IsLoading)
                return;
            
            if (!_car.IsInitialized)
            {
                _car.OnInitialized += Setup;
                return;    
            }
            
            Setup();
        }

        private void Setup()
        {
            // Unsubscribing here keeps later OnInitialized raises from setting the car up again.
            _car.OnInitialized -= Setup;
            
            _body.Setup(_car);
            _settings.Setup(_car);
            _driving.Setup(_car);
        }

        [System.Serializable]
        private class DrivingSetuper : ICarSetuper
        {
            [SerializeField] 
            private bool _canBePossessed = true;
            
            public void Setup(Car car)
            {
                // Unlike the other setupers, this one silently skips a car without a driving
                // module.
                if (!car.TryGetModule(out ICarDrivingModule modDriving)) return;

                modDriving.SetPossessionAvailability(_canBePossessed);
            }
        }

        [System.Serializable]
        private class SettingsSetuper : ICarSetuper
        {
            [SerializeField] 
            private bool _carJackRequired = true;

            [ValueDropdown("GetRegistrationsDropdown")] 
            [SerializeField] 
            private int _registration = -1;
            
            [SerializeField] 
            private CarStateConfiguration _configuration;

            public void Setup(Car car)
            {
                var jackModule = car.GetModule<ICarJackModule>();
                jackModule.SetJackRequirements(_carJackRequired);

                // Unity's object bool check skips an unassigned configuration.
                if(_configuration)
                    _configuration.Apply(car);

                var plateModule = car.GetModule<ICarRegistrationPlateModule>();
                plateModule.SetPlates(_registration);
            }

            private System.Collections.IEnumerable GetRegistrationsDropdown() => new ValueDropdownList<int>
            {
                {"None", -1},
            };
        }


        [System.Serializable]
        private class BodySetuper : ICarSetuper
        {
            [SerializeField] private PaintColorData MainColor;
            [SerializeField] private SetupDecalConfig _rust;
            [SerializeField] private SetupDecalConfig _dirt;
            [SerializeField] private SetupDecalConfig _dents;

            public void Setup(Car car)
            {
                var decalsModule = car.GetModule<ICarDecalsModule>();
                // Paint is applied before any decals are spawned.
                decalsModule.Paint(MainColor.Color);

                SpawnDecals(_dents, () => decalsModule.DentsDecals.ForEach(x => x.PaintAll()),
                    decalsModule.SpawnDents);

                SpawnDecals(_rust, () => decalsModule.RustDecals.ForEach(x => x.PaintAll()),
                    decalsModule.SpawnRust);

                SpawnDecals(_dirt, () => decalsModule.DirtDecals.ForEach(x => x.PaintAll()),
                    decalsModule.SpawnDirt);
            }

            /// <summary>
            /// SpawnAll takes priority over the specific config; with neither SpawnAll nor a valid
            /// config, nothing is spawned.
            /// </summary>
            private void SpawnDecals(SetupDecalConfig config, System.Action spawnAll, System.Action<DecalConfig> spawnConfig)
            {
                if (config.SpawnAll)
                {
                    spawnAll?.Invoke();
                }
                else if (config.Decals.IsValid())
                {
                    spawnConfig?.Invoke(config.Decals);
                }
            }

            [System.Serializable]
            private class SetupDecalConfig
            {
                public bool SpawnAll;
                public DecalConfig Decals;
            }
        }

        private interface ICarSetuper
        {
            public void Setup(Car car);
        }
    }
}
