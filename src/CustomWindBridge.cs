/*
 * Copies an assigned WindZone's settings into global shader properties every frame, in the editor
 * too because of ExecuteAlways, so shaders reading these names follow the zone; with no zone
 * assigned, the last values set stay in place.
 */
using UnityEngine;

[ExecuteAlways]
public class CustomWindBridge : MonoBehaviour
{
    [SerializeField] private WindZone _windZone;

    private void Update()
    {
        UpdateWindParameters();
    }

    private void UpdateWindParameters()
    {
        if (_windZone)
        {
            // The wind direction is the zone's forward axis, so rotating the object turns the
            // wind.
            Shader.SetGlobalVector("_WindDirection", _windZone.transform.forward);
            Shader.SetGlobalFloat("_WindMain", _windZone.windMain);
            Shader.SetGlobalFloat("_WindPulseFrequency", _windZone.windPulseFrequency);
            Shader.SetGlobalFloat("_WindPulseMagnitude", _windZone.windPulseMagnitude);
            Shader.SetGlobalFloat("_WindTurbulence", _windZone.windTurbulence);
        }
    }

    private void Reset()
    {
        // Runs when the component is added or reset, picking a WindZone on the same object, or
        // null if there is none.
        _windZone = GetComponent<WindZone>();
    }
}
