/*
 * Switches a Cinemachine virtual camera on or off through its priority, resetting the view on
 * activation; subclasses define how look input moves the view.
 */
using UnityEngine;
using Cinemachine;

public abstract class BaseDrivingCameraBehaviour : MonoBehaviour
{
    [SerializeField]
    private CinemachineVirtualCamera _camera;
    public bool IsActive => _camera.Priority > 0;
    public void Set(bool active)
    {
        if (IsActive == active)
            return;
        
        if (active)
            ResetView();

        _camera.Priority = active ? 10 : -1;
    }

    public abstract void ResetView();
    public abstract void MoveView(Vector2 lookInput);
}
