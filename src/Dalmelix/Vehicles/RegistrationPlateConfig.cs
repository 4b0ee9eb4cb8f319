/*
 * Chooses a plate material: a random one from the game database when _random is set, otherwise the
 * serialized material, which may be null.
 */
using MELRALIX;
using UnityEngine;

namespace Dalmelix.Vehicles
{
    [System.Serializable]
    public class RegistrationPlateConfig
    {
        [SerializeField] private bool _random;
        [SerializeField] private Material _material;

        public Material GetPlatesMaterial()
        {
            if (_random)
            {
                return Game.Instance.Database.RegistrationPlates.GetRandom();
            }

            return _material;
        }
    }
}
