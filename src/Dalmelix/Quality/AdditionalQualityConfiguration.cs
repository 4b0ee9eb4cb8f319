/*
 * Holds a designer-made list of per-quality-level settings as an asset: post-processing profile,
 * shadow resolution and type, contact shadows, lens flare and volumetrics. Get looks up the entry
 * for a given QualityLevel, and setters read the entry it returns; a level with no entry yields
 * null.
 */
using System;
using System.Collections.Generic;
using MELRALIX.Progress;
using UnityEngine;
using UnityEngine.Rendering;

namespace Dalmelix.Quality
{
    [CreateAssetMenu(menuName = "Gameplay/Settings/Create Additional Quality Configuration")]
    public class AdditionalQualityConfiguration : ScriptableObject
    {
        [Serializable]
        public class QualityConfiguration
        {
            [Header("Postprocessing Volume")]
            public VolumeProfile VolumeProfile;

            public LightShadowResolution ShadowResolution;
            public int ContactShadowsLevel;
            public QualityLevel QualityLevel = QualityLevel.None;

            [Header("Lightning")]
            public bool LensFlareEnabled = true;
            public LightShadows ShadowsType = LightShadows.Soft;

            [Header("Rendering")]
            public bool VolumetricsEnabled = true;
        }

        public List<QualityConfiguration> _configs = new();
        
        public QualityConfiguration Get(QualityLevel level)
        {
            // List.Find returns the first match, so with duplicate QualityLevel entries the
            // earlier one wins; no match returns null.
            return _configs.Find(x => x.QualityLevel == level);
        }
    }
}
