/*
 * Turns a car part's plowing behaviour on only while the car it is bound to is possessed. The
 * part's CarBinded event is watched while this component is enabled. Binding caches the car's
 * driving module and listens for possession changes, and unbinding or disabling drops that
 * subscription.
 */
using UnityEngine;
using Dalmelix.Interactables;

namespace Dalmelix.Vehicles
{
    public class CarPlowingBehaviour : MonoBehaviour
    {
        [SerializeField]
        private CarPartBehaviour _carPart;
        [SerializeField]
        private PlowingBehaviour _plowingBehaviour;
        
        private Car _car;
        private ICarDrivingModule _drivingModule;

        private void OnEnable()
        {
            _carPart.CarBinded += OnCarBinded;
        }

        private void OnDisable()
        {
            _carPart.CarBinded -= OnCarBinded;

            if (_drivingModule != null)
                _drivingModule.PossessedChanged -= OnCarPossessedChanged;
            
            _car = null;
            _drivingModule = null;
        }
        
        private void OnCarBinded(Car car)
        {
            // A null car means the part was unbound, so plowing is switched off and the possession
            // listener is removed.
            if (car == null)
            {
                if (_drivingModule != null)
                    _drivingModule.PossessedChanged -= OnCarPossessedChanged;

                _car = null;
                _drivingModule = null;

                _plowingBehaviour.SetActive(false);
                return;
            }

            _car = car;
            _car.GetModule(out _drivingModule);
            _drivingModule.PossessedChanged += OnCarPossessedChanged;
        }
        
        private void OnCarPossessedChanged()
        {
            if (_drivingModule == null)
                return;

            // Follows the possession state directly: true turns plowing on and false turns it off.
            _plowingBehaviour.SetActive(_drivingModule.IsPossessed);
        }
    }
}
