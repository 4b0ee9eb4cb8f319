/*
 * Swaps a rendering Volume's profile for the one held in the selected quality configuration.
 */
#pragma warning disable CS0618

using MELRALIX.Progress;
using UnityEngine;
using UnityEngine.Rendering;

namespace Dalmelix.Quality
{
    public class VolumeQualitySetter : BaseQualitySetter
    {
        [SerializeField]
        private Volume _volume;

        private void Reset()
        {
            // Unity calls Reset when the component is added, which fills in the Volume from the
            // same object.
            _volume = GetComponent<Volume>();
        }

        public override void SetQualityLevel(QualityLevel level, AdditionalQualityConfiguration.QualityConfiguration configuration)
        {
            _volume.profile = configuration.VolumeProfile;
            // Asks Unity to recompute environment lighting after the profile swap.
            DynamicGI.UpdateEnvironment();
        }
    }
}
