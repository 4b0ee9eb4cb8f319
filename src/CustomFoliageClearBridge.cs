/*
 * Publishes this object's world position and a clear radius to global shader properties while
 * active. ExecuteAlways lets it run in edit mode as well. The radius is pushed only on Awake and
 * when SetState turns it on, so a changed _radius reaches shaders only after SetState(true).
 */
using UnityEngine;

[ExecuteAlways]
public class CustomFoliageClearBridge : MonoBehaviour
{
    [SerializeField] private float _radius = 5f;
    [SerializeField] private bool _isActive;

    private static readonly int FoliageCarPosition = Shader.PropertyToID("_FoliageCarPosition");
    private static readonly int FoliageClearRadius = Shader.PropertyToID("_FoliageClearRadius");

    private void Awake()
    {
        UpdateRadius();
    }

    public void SetState(bool state)
    {
        _isActive = state;
        if (_isActive)
            UpdateRadius();
    }

    private void LateUpdate()
    {
        // Turning it off only stops updates; the last position and radius stay set globally.
        if (!_isActive)
            return;

        Shader.SetGlobalVector(FoliageCarPosition, transform.position);
    }


    private void UpdateRadius()
    {
        if (!_isActive)
            return;

        Shader.SetGlobalFloat(FoliageClearRadius, _radius);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(transform.position, _radius);
    }
}
