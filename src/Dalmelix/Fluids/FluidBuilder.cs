/*
 * Pairs a FluidData reference with an amount, and keeps the pair serializable by storing the
 * data's unique ID instead of the object. The ID is written before serialization. After
 * deserialization it is resolved back through the game's scriptable database, but only while the
 * application is playing.
 */
using System;
using MELRALIX;
using UnityEngine;

namespace Dalmelix.Fluids
{
    [Serializable]
    public class FluidBuilder : ISerializationCallbackReceiver
    {
        [NonSerialized] public FluidData FluidData;

        [SerializeField] private float _amount;
        [SerializeField, HideInInspector] private string _fluidDataID;

        public float Amount
        {
            get { return _amount; }
            set { _amount = value; }
        }

        public FluidBuilder(FluidData fluidData, float amount)
        {
            FluidData = fluidData;
            Amount = amount;
        }

        public void OnBeforeSerialize()
        {
            _fluidDataID = FluidData ? (string)FluidData.UniqueID : string.Empty;
        }

        public void OnAfterDeserialize()
        {
            // Outside play mode, or when the ID is empty or not found, FluidData is not assigned
            // here.
            if (Application.isPlaying)
            {
                if (!string.IsNullOrEmpty(_fluidDataID) && Game.Instance.Database.Scriptables.TryGet<FluidData>(_fluidDataID, out var fluidData))
                {
                    FluidData = fluidData;
                    return;
                }
            }
        }
    }
}
