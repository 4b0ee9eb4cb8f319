/*
 * Keeps the set of plates registered on a car and forwards plate changes to each of them; the
 * HashSet makes registering the same plate twice harmless.
 */
using System.Collections.Generic;
using MELRALIX;
using UnityEngine;

namespace Dalmelix.Vehicles
{
    public class RegistrationPlateModule : CarModule, ICarRegistrationPlateModule
    {
        private readonly HashSet<RegistrationPlate> _registrationPlates = new HashSet<RegistrationPlate>();

        public void RegisterPlate(RegistrationPlate plate)
        {
            _registrationPlates.Add(plate);
        }
        
        public void UnregisterPlate(RegistrationPlate plate)
        {
            _registrationPlates.Remove(plate);
        }
        
        public void SetPlates(RegistrationPlateConfig config)
        {
            // With _random set, this draws one random material only for the null check, and each
            // plate then draws its own.
            if (config.GetPlatesMaterial() == null)
            {
                return;
            }
            
            foreach (RegistrationPlate plate in _registrationPlates)
            {
                plate.SetPlates(config);
            }
        }

        public void SetPlates(int index)
        {
            foreach (RegistrationPlate plate in _registrationPlates)
            {
                plate.SetPlates(index);
            }
        }
    }
}
