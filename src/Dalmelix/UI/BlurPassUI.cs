/*
 * Provides background blur by switching an HDRP CustomPassVolume on and off. Setup binds the
 * volume to the world camera from the camera FOV module, so the pass targets that camera.
 */
using PolymindGames;
using PolymindGames.UISystem;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace Dalmelix.UI
{
    public class BlurPassUI : BlurUI
    {
        [SerializeField] private CustomPassVolume m_Volume;

        public override void EnableBlurredBackground()
        {
            m_Volume.enabled = true;
        }

        public override void DisableBlurredBackground()
        {
            m_Volume.enabled = false;
        }

        /// <summary>
        /// Runs before the volume is useful, because targetCamera restricts the custom pass to that
        /// camera.
        /// </summary>
        protected override void Setup()
        {
            var camera = GetModule<ICameraFOVHandler>().UnityWorldCamera;
            m_Volume.targetCamera = camera;
        }
    }
}
