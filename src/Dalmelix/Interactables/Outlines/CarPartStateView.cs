/*
 * Keeps a car part's quality-dependent look in step with the part. It applies the current quality
 * once on Start and, while enabled, re-applies it whenever the part raises QualityChanged.
 */
using Dalmelix.Vehicles;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables.Outlines
{
    [RequireComponent(typeof(EPOOutline.Outlinable))]
    public class CarPartStateView : IStateGrabbableView<CarPartStateSwitcher>
    {
        #region Properties
        public CarPartBehaviour CarPart => Owner as CarPartBehaviour;
        #endregion
        
        
        #region Messages
        protected override void Start()
        {
            base.Start();
            SetQuality(CarPart.Quality);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The null check skips subscribing when Owner is not a CarPartBehaviour. OnDisable
            // removes the same handler, so repeated enable and disable cycles do not stack
            // subscriptions.
            if (CarPart != null) CarPart.QualityChanged += SetQuality;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (CarPart != null) CarPart.QualityChanged -= SetQuality;
        }
        #endregion

        
        #region Methods
        public void SetQuality(float quality)
        {
            View.SetQuality(quality);
        }
        #endregion
    }
}
