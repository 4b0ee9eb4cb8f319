/*
 * Lets a character pick up physics objects it looks at and carry them on a spring toward a point
 * in front of the view. Each Update raycasts for a grabbable and, while holding, for a slot. Hover
 * start and stop fire by comparing this frame's detections with last frame's. StartGrabbing saves
 * the rigidbody's settings, overrides them and blocks other character modules. LateUpdate then
 * computes the target point and FixedUpdate pulls the body toward it. StopGrabbing restores the
 * settings, attaches the object to a targeted slot and sets a short regrab delay.
 */
using System;
using Dalmelix.Interactables;
using Dalmelix.Managers;
using Dalmelix.Player;
using Dalmelix.Vehicles;
using PolymindGames;
using PolymindGames.InteractionSystem;
using UnityEngine;
using UnityEngine.Events;

public class GrabbingHandler : CharacterBehaviour, IGrabbingHandler
{
    /// <summary>
    /// Lookup depth passed to Interactions.TryGetComponent when resolving a grabbable from the hit
    /// collider.
    /// </summary>
    private const int MAX_LOOK_DEPTH = 4;
    
    [SerializeField, Tooltip("The transform used in raycasting.")]
    private Transform m_View;
    
    [SerializeField, Tooltip("Interaction layer mask, everything this handler can 'see'.")]
    private LayerMask m_LayerMask;

    [SerializeField, Range(0.01f, 25f), Tooltip("The raycast max distance, anything further away will be ignored.")]
    private float m_RaycastDistance = 2.5f;

    [SerializeField] private Vector3 m_HoldingOffset = new Vector3(0, 0, 1.5f);
    [SerializeField] private float m_RotateFactor = 0.05f;
    [SerializeField] private float m_ObjectMass = 1f;
    [SerializeField] private float m_ObjectDrag;
    [SerializeField] private float m_ObjectAngularDrag;
    [SerializeField] private float m_SpringForce = 90;
    /// <summary>
    /// Multiplies both linear and angular velocity every physics step, so 0.8 removes 20% of the
    /// velocity per step.
    /// </summary>
    [SerializeField, Range(0, 1)] private float m_SpringDamping = 0.8f;


    /// <summary>
    /// Holds the grabbed rigidbody's settings as they were at grab time, so StopGrabbing can put
    /// them back.
    /// </summary>
    private readonly RigidbodySerializer m_GrabbedObjectPhysics = new RigidbodySerializer();

    private GrabbableInfo m_GrabbableInfo;
    private IGrabbableSlot m_GrabbableSlot;
    /// <summary>
    /// A Time.timeSinceLevelLoad value; StartGrabbing is ignored until it passes.
    /// </summary>
    private float m_GrabDelay;
    private IInteractionHandler m_InteractionHandler;
    /// <summary>
    /// Set by OnBlockModule; while true, Update skips detection and hover, but LateUpdate and
    /// FixedUpdate still move a held object.
    /// </summary>
    private bool m_IsDisable;
    /// <summary>
    /// The previous frame's detections, compared with the current ones so hover events fire only on
    /// change.
    /// </summary>
    private GrabbableInfo m_LastGrabbableInfo;
    private IGrabbableSlot m_LastGrabbableSlot;

    private float m_Distance;
    private Vector3 m_TargetPosition;
    private Vector3 m_GrabOffset;

    private IModulesBlockHandler m_ModulesBlocker;

    private IEventBus _eventBus;

    [Header("Slots raycasting")]
    [SerializeField]
    private LayerMask _slotsRaycastLayer;
    [SerializeField]
    private float _slotRaycastDistance = 3f;

    public IGrabbable LastHoldingGrabbable { get; private set; }
    public Transform View => m_View;

    public bool IsHolding => HoldingGrabbable != null;
    public IGrabbable HoldingGrabbable { get; private set; }
    public Locker GrabbingLocker { get; } = new();

    public event UnityAction<IGrabbable> StartHover;
    public event UnityAction<IGrabbable> StopHover;
    public event UnityAction<IGrabbable> Grabbed;

    /// <summary>
    /// Added to the interaction handler for the duration of a hold and removed on release.
    /// </summary>
    private readonly IInteractionFilter _grabbableHoverFilter = new GrabbableInteractionFilter {AllowType = false};

    private void Update()
    {
        if (!Character.IsInitialized || m_IsDisable)
            return;

        UpdateBehaviour();
    }

    private void LateUpdate()
    {
        if (!IsHolding)
            return;

        // Moves the holding point by the offset from the grab anchor to the object's origin, so
        // the anchor rather than the pivot lands on the holding point; an anchor at local
        // (0,0.5,0), unrotated and unscaled, puts the origin 0.5 below the holding point.
        m_TargetPosition =
            m_View.TransformPoint(m_HoldingOffset) + (HoldingGrabbable.transform.position -
                                                      HoldingGrabbable.transform.TransformPoint(m_GrabOffset));
    }

    private void FixedUpdate()
    {
        if (!IsHolding)
            return;

        var distance = Vector3.Distance(HoldingGrabbable.rigidbody.position, m_TargetPosition);

        var velocityTarget = CalculateVelocityTarget(HoldingGrabbable.rigidbody, m_TargetPosition);
        // The added speed grows linearly with distance: spring 90 * step 0.02 * 0.5 m gives 0.9
        // m/s toward the target, before damping is applied.
        HoldingGrabbable.rigidbody.linearVelocity += velocityTarget.normalized * (m_SpringForce * Time.fixedDeltaTime * distance);
        HoldingGrabbable.rigidbody.linearVelocity *= m_SpringDamping;
        HoldingGrabbable.rigidbody.angularVelocity *= m_SpringDamping;
    }


    public void StartGrabbing()
    {
        if (m_GrabDelay > Time.timeSinceLevelLoad)
            return;

        // A grab needs a current hover detection; nothing happens while already holding.
        if (HoldingGrabbable != null || m_GrabbableInfo == null || m_GrabbableInfo.Grabbable == null)
            return;

        // CanBeGrabbed looks only at this handler's state, and TryGrab may still refuse; the state
        // changes only when both pass.
        if (CanBeGrabbed(m_GrabbableInfo.Grabbable) && m_GrabbableInfo.Grabbable.TryGrab(this))
        {
            HoldingGrabbable = m_GrabbableInfo.Grabbable;
            m_ModulesBlocker.BlockModules(true, this);
            // The snapshot must come before the overrides below, otherwise StopGrabbing would
            // restore the overridden values.
            m_GrabbedObjectPhysics.Update(HoldingGrabbable.rigidbody);

            HoldingGrabbable.rigidbody.linearDamping = m_ObjectDrag;
            HoldingGrabbable.rigidbody.angularDamping = m_ObjectAngularDrag;
            HoldingGrabbable.rigidbody.useGravity = false;
            HoldingGrabbable.rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
            HoldingGrabbable.rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

            m_Distance = Vector3.Distance(HoldingGrabbable.transform.position, m_View.position);
            m_GrabOffset = HoldingGrabbable.GetLocalGrabAnchor();

            m_InteractionHandler.AddInteractionFilter(_grabbableHoverFilter);
            Grabbed?.Invoke(m_GrabbableInfo.Grabbable);
            _eventBus.Rise(new GrabGrabbableEvent(m_GrabbableInfo.Grabbable));
        }
    }

    public void StopGrabbing()
    {
        if (HoldingGrabbable == null)
            return;

        // Blocks a regrab for 0.25 s after release.
        m_GrabDelay = Time.timeSinceLevelLoad + 0.25f;

        m_ModulesBlocker.BlockModules(false, this);

        // Settings are restored only if the rigidbody still exists.
        if (HoldingGrabbable.rigidbody != null) 
            m_GrabbedObjectPhysics.Apply(HoldingGrabbable.rigidbody);

        HoldingGrabbable.OnStopGrab();

        // The slot detected while holding, if any, receives the object after its physics are
        // restored.
        if (m_GrabbableSlot != null)
            m_GrabbableSlot.Attach(HoldingGrabbable);

        m_InteractionHandler.RemoveInteractionFilter(_grabbableHoverFilter);

        _eventBus.Rise(new DropGrabbableEvent((Grabbable) HoldingGrabbable));

        // Kept so UpdateSlotHovering can end the slot hover on the frame after release.
        LastHoldingGrabbable = HoldingGrabbable;
        HoldingGrabbable = null;
    }

    public void Rotate(float value)
    {
        if (HoldingGrabbable == null)
            return;

        // Left-multiplying yaws around the world Y axis; a scroll value of 120 with factor 0.05
        // turns the object 6 degrees.
        HoldingGrabbable.rigidbody.MoveRotation(Quaternion.Euler(0f, value * m_RotateFactor, 0f) *
                                                      HoldingGrabbable.rigidbody.rotation);
    }


    public bool CanBeGrabbed(IGrabbable grabbable)
    {
        return !IsHolding && !GrabbingLocker.IsLocked;
    }

    public void AddGrabbingLocker(UnityEngine.Object locker)
    {
        GrabbingLocker.AddLocker(locker);
    }

    public void RemoveGrabbingLocker(UnityEngine.Object locker)
    {
        GrabbingLocker.RemoveLocker(locker);
    }

    protected override void OnBehaviourEnabled()
    {
        GetModule(out m_ModulesBlocker);
        GetModule(out m_InteractionHandler);
        GameplayManager.TryGetManager(out _eventBus);

        // Unsubscribing first stops repeated enables from subscribing twice.
        m_ModulesBlocker.onBlockModule -= OnBlockModule;
        m_ModulesBlocker.onBlockModule += OnBlockModule;

    }

    private void OnBlockModule(bool value, ICharacterModule[] exceptions)
    {
        // If any exception is a grabbing handler, the call is ignored entirely, including an
        // unblock.
        foreach (var except in exceptions)
        {
            if (except is IGrabbingHandler)
                return;
        }

        m_IsDisable = value;
    }

     /// <summary>
     /// Detection runs before hovering, and the last values are saved after both, so hovering
     /// compares this frame with the previous one.
     /// </summary>
     private void UpdateBehaviour()
    {
        UpdateDetection();
        UpdateSlotDetection();

        UpdateHovering();
        UpdateSlotHovering();

        m_LastGrabbableInfo = m_GrabbableInfo;
        m_LastGrabbableSlot = m_GrabbableSlot;
    }

    private void UpdateHovering()
    {
        if (!IsHolding)
        {
            // Runs when the detection changed, including a change to or from nothing; the same
            // grabbable on two frames fires nothing.
            if (m_GrabbableInfo == null || m_LastGrabbableInfo == null ||
                (m_GrabbableInfo.Grabbable != m_LastGrabbableInfo.Grabbable))
            {
                if (m_GrabbableInfo != null)
                {
                    m_GrabbableInfo.Grabbable.OnHoverStart(Character);
                    StartHover?.Invoke(m_GrabbableInfo.Grabbable);
                }

                // The Unity-object cast skips a previous target that has since been destroyed.
                if (m_LastGrabbableInfo != null && (m_LastGrabbableInfo.Grabbable as UnityEngine.Object))
                {
                    m_LastGrabbableInfo.Grabbable.OnHoverEnd(Character);
                    StopHover?.Invoke(m_LastGrabbableInfo.Grabbable);
                }
            }
        }
    }

    private void UpdateSlotHovering() 
    {
        if (!IsHolding)
        {
            // When not holding, m_GrabbableSlot is cleared each frame, so this fires only on the
            // first frame after release, with the object just released.
            if (m_LastGrabbableSlot as UnityEngine.Object)
            {
                m_LastGrabbableSlot.OnHoverStop(this, LastHoldingGrabbable);
            }
        }
        else 
        {
            // While holding, a change of target ends hover on the old slot and starts it on the
            // new one.
            if ((m_LastGrabbableSlot as UnityEngine.Object) && m_LastGrabbableSlot != m_GrabbableSlot)
            {
                m_LastGrabbableSlot.OnHoverStop(this, HoldingGrabbable);
            }

            if (m_GrabbableSlot != null && m_GrabbableSlot != m_LastGrabbableSlot)
            {
                m_GrabbableSlot.OnHoverStart(this, HoldingGrabbable);
            }
        }
    }

    private void UpdateDetection()
    {
        var ray = new Ray(m_View.transform.position, m_View.transform.forward);

        // A lock on grabbing or a missed raycast clears the detection.
        if (!GrabbingLocker.IsLocked && TryDetectObject(ray, out var hit))
        {
            var col = hit.collider;
            // The same collider as last frame keeps the existing info without resolving it again;
            // a new collider resolves again or clears it.
            if (m_LastGrabbableInfo == null || m_LastGrabbableInfo.Collider != col)
            {
                if (Interactions.TryGetComponent(col, MAX_LOOK_DEPTH, out IGrabbable grabbable) &&
                    grabbable.InteractionEnabled && CanBeGrabbed(grabbable))
                {
                    m_GrabbableInfo = new GrabbableInfo(col, grabbable);
                }
                else
                    m_GrabbableInfo = null;
            }
        } else 
        {
            m_GrabbableInfo = null;
        }
    }

    private void UpdateSlotDetection()
    {
        if (HoldingGrabbable != null) 
        {
            // Slots use their own distance and layer mask and are searched only while holding.
            bool sucess = Physics.Raycast(View.position, View.forward, out RaycastHit hit, _slotRaycastDistance, _slotsRaycastLayer);
            if (sucess) 
            {
                // The first IGrabbableSlot found from the hit object becomes the target; otherwise
                // the target is cleared.
                if (UnityExtensions.TryGetComponentInFirstParent(hit.collider.gameObject, out IGrabbableSlot slot))
                {
                    m_GrabbableSlot = slot;
                    return;
                }
            }
            m_GrabbableSlot = null;
        }
        else 
        {
            m_GrabbableSlot = null;
        }
    }

    private bool TryDetectObject(Ray ray, out RaycastHit hitInfo)
    {
        return Physics.Raycast(ray, out hitInfo, m_RaycastDistance, m_LayerMask);
    }

    private Vector3 CalculateVelocityTarget(Rigidbody rb, Vector3 targetPosition)
    {
        return (targetPosition - rb.position);
    }

    private void OnDrawGizmos()
    {
        if (!UnityEngine.Application.isPlaying)
            return;

        if (!IsHolding)
            return;

        // Red marks the spring target and yellow the raw holding point; they differ by the grab
        // anchor offset.
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(m_TargetPosition, 0.1f);
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(m_View.TransformPoint(m_HoldingOffset), 0.1f);
    }
}
