/*
 * Moves a Rigidbody along a Guideway by tracking a distance along its path. Start puts the body at
 * the startPosition fraction of the path. Each physics step, FixedUpdate advances that distance by
 * speed and direction, or smooth-damps it toward an end, then applies the move type's end rule,
 * moves the body to the matching path point and raises WalkerMoved. The context-menu methods and
 * SetSpeed change direction and speed while it runs.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class GuidewayWalker : MonoBehaviour
{
    public Guideway guideway;
    public WalkerMoveType moveType;
    public float speed;
    [Range(0.0f, 1.0f)]
    public float startPosition;
    public bool moveSmoothing;
    public WalkerMoveDirection startMoveDirection = WalkerMoveDirection.Forward;

    private int moveDirection;
    private float distTraveled;
    /// <summary>
    /// Margin for counting a distance as being at either end of the path.
    /// </summary>
    private const float epsilon = 0.001f;
    private float smoothTime = 0.3f;

    private Rigidbody rigidbody;
    private float smoothingVelocity;

    public event Action WalkerMoved;

    public bool IsWalking => guideway != null;

    /// <summary>
    /// Takes the point one fixed step ahead minus the current point, so it is zero when
    /// moveDirection is 0. It needs a non-null guideway.
    /// </summary>
    public Vector3 WalkDirection => (guideway.GetPointAtDistance(distTraveled + (speed * moveDirection) * Time.fixedDeltaTime) - guideway.GetPointAtDistance(distTraveled)).normalized;
    
    private void Awake()
    {
        rigidbody = GetComponent<Rigidbody>();
    }

    private void Start()
    {
        SetInitialState();
    }

    public void SetInitialState()
    {
        if (guideway)
        {
            UpdateStartPosition();
            // For example, a startPosition of 0.25 on a path of MaxDistance 8 gives a distance of
            // 2.
            this.distTraveled = guideway.MaxDistance * startPosition;
        }

        // FixedUpdate treats 0 as stopped.
        moveDirection = (int)startMoveDirection;
    }

    private void FixedUpdate()
    {
        if (moveDirection == 0 || guideway == null)
        {
            return;
        }

        float maxDistance = guideway.MaxDistance;
       
        //Move Object
        if (moveSmoothing)
        {
            // A direction of 1 damps toward maxDistance and any other nonzero value damps toward
            // 0. Speed caps the damping rate.
            float direction = moveDirection == 1 ? maxDistance : 0;
            this.distTraveled = Mathf.SmoothDamp(this.distTraveled, direction, ref smoothingVelocity, smoothTime, speed);
        }
        else
        {
            this.distTraveled += speed * Time.fixedDeltaTime * moveDirection;
        }

        switch (moveType)
        {
            case WalkerMoveType.OneShot:
                this.distTraveled = Mathf.Clamp(this.distTraveled, 0, maxDistance);
                break;
            case WalkerMoveType.Reverse:
                // With maxDistance 10, a distance of 9.9995 is at least 9.999, so direction flips
                // to -1 and the distance is clamped.
                if (this.distTraveled >= maxDistance - epsilon || this.distTraveled <= epsilon)
                {
                    moveDirection *= -1;
                    this.distTraveled = Mathf.Clamp(this.distTraveled, 0, maxDistance);
                }
                break;
            case WalkerMoveType.Loop:
                // Wraps forward travel back to 0 and backward travel to the far end.
                if (this.distTraveled >= maxDistance - epsilon)
                {
                    this.distTraveled = 0;
                }
                else if (this.distTraveled <= epsilon)
                {
                    this.distTraveled = maxDistance;
                }

                break;
        }

        Vector3 newMovement = guideway.GetPointAtDistance(this.distTraveled);
        rigidbody.MovePosition(newMovement);
        WalkerMoved?.Invoke();
    }

    public void UpdateStartPosition()
    {
        transform.position = guideway.GetPointAtPercent(startPosition);
    }

    private void OnValidate() 
    {
        //Update Start Position Preview
        if (guideway && !Application.isPlaying)
        {
            UpdateStartPosition();
        }
    }

    #region ContextActions

    [ContextMenu("Move Forward")]
    public void MoveForward()
    {
        moveDirection = 1;
    }

    [ContextMenu("Move Backwards")]
    public void MoveBackwards()
    {
        moveDirection = -1;
    }

    [ContextMenu("Stop Move")]
    public void StopMove()
    {
        moveDirection = 0;
    }

    #endregion

    public void SetSpeed(float speed)
    {
        this.speed = speed;
    }
}
