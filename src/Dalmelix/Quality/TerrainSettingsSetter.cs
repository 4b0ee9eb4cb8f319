/*
 * Keeps a terrain's detail density equal to the grass density preference, applying it at start and
 * again whenever the preference changes.
 */
using MELRALIX;
using MELRALIX.Progress;
using UnityEngine;

namespace Dalmelix.Quality
{
    public class TerrainSettingsSetter : MonoBehaviour
    {
        [SerializeField]
        private Terrain _terrain;

        public float GrassDensity => Game.Instance.Preferences.PlayerData.Settings.Quality.GrassDensity;

        private void Start()
        {
            UpdateDensity();
        }

        private void OnEnable()
        {
            Game.Instance.Preferences.GrassDensityChanged += UpdateDensity;
        }

        private void OnDisable()
        {
            Game.Instance.Preferences.GrassDensityChanged -= UpdateDensity;
        }

        private void UpdateDensity()
        {
            // Unity treats detailObjectDensity as a 0 to 1 fraction of the painted detail objects.
            _terrain.detailObjectDensity = GrassDensity;
        }
    }
}
