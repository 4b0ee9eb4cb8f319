/*
 * Lets a grabbing handler pick up a physics object and lets a slot hold it. TryGrab checks
 * CanBeGrabbed, sets the grab flags, makes the body non-kinematic and raises OnGrabbed, and
 * OnStopGrab clears IsGrabbed and raises OnDropped. OnSlotInserted makes the body kinematic,
 * parents the object to the slot's attach point and tweens its local pose onto it, raising
 * SlotReached when the move ends. Hover calls switch the effect if one is set, then run the
 * overridable hooks.
 */
using DG.Tweening;
using Dalmelix.Interactables;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Physics object the grabbing handler pulls around; it can sit in an IGrabbableSlot, tweening
/// onto the slot's attach point and raising SlotReached when it arrives.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class Grabbable : MonoBehaviour, IGrabbable
{
    [SerializeField] private bool _interactionEnabled = true;
    [SerializeField] private Vector3 _grabAnchor;
    [SerializeField] private float _slotReachDuration = 0.25f;

    public Rigidbody m_rigidbody;

    [SerializeField] protected IInteractableEffect m_OutlineBehaviour;

    /// <summary>
    /// Mass read from the body in Awake and kept so AddRigidBody can give a newly added body the
    /// same mass. It stays 1 if there was no body.
    /// </summary>
    private float _mass = 1f;
    private Transform _transform;

    public virtual bool InteractionEnabled
    {
        get => _interactionEnabled;
        set => _interactionEnabled = value;
    }

    /// <summary>
    /// Without a holders module, only InteractionEnabled decides.
    /// </summary>
    public virtual bool CanBeGrabbed => InteractionEnabled && (HoldersModule == null || HoldersModule.CanBeGrabbed);
    /// <summary>
    /// WasGrabbed is set by the first successful grab and is not cleared in this class. IsGrabbed
    /// follows each grab and drop.
    /// </summary>
    public bool WasGrabbed { get; private set; }
    public bool IsGrabbed { get; private set; }
    public bool IsInsideSlot => Slot != null;
    public IGrabbableSlot Slot { get; private set; }
    public GrabbableHoldersModule HoldersModule { get; private set; }

    /// <summary>
    /// Caches the transform lazily, so it works even when called before Awake.
    /// </summary>
    public Transform Transform => _transform != null ? _transform : _transform = transform;
    public new Rigidbody rigidbody => m_rigidbody;

    public event UnityAction OnGrabbed;
    public event UnityAction OnDropped;
    public event UnityAction SlotInserted;
    public event UnityAction SlotRemoved;
    public event UnityAction SlotReached;

    protected virtual void Awake()
    {
        _transform = transform;

        if (m_rigidbody == null)
            m_rigidbody = GetComponent<Rigidbody>();
        if (m_rigidbody != null)
            _mass = m_rigidbody.mass;

        if (m_OutlineBehaviour == null)
            m_OutlineBehaviour = GetComponent<IInteractableEffect>();

        HoldersModule = GetComponent<GrabbableHoldersModule>();
        if (HoldersModule != null)
            HoldersModule.Setup(this);
    }

    protected virtual void OnDestroy()
    {
        // Kills the slot tweens on this transform so that none keeps running, or raises
        // SlotReached, after the object is destroyed.
        Transform.DOKill();
    }

    protected void AddRigidBody()
    {
        // An existing body is reused with its own mass. Only a newly added body gets the cached
        // mass.
        m_rigidbody = gameObject.GetComponent<Rigidbody>();
        if (m_rigidbody == null)
        {
            m_rigidbody = gameObject.AddComponent<Rigidbody>();
            m_rigidbody.mass = _mass;
        }
    }

    public Vector3 GetLocalGrabAnchor() => _grabAnchor;

    public virtual bool TryGrab(IGrabbingHandler holder)
    {
        if (!CanBeGrabbed)
            return false;

        IsGrabbed = true;
        WasGrabbed = true;

        if (m_rigidbody != null)
            m_rigidbody.isKinematic = false;

        OnGrabbed?.Invoke();
        return true;
    }

    public virtual void OnStopGrab()
    {
        IsGrabbed = false;
        OnDropped?.Invoke();
    }

    public void OnHoverStart(ICharacter character)
    {
        if (m_OutlineBehaviour != null)
            m_OutlineBehaviour.EnableEffect();

        OnHoverStarted(character);
    }

    public void OnHoverEnd(ICharacter character)
    {
        if (m_OutlineBehaviour != null)
            m_OutlineBehaviour.DisableEffect();

        OnHoverEnded(character);
    }

    protected virtual void OnHoverStarted(ICharacter character) { }
    protected virtual void OnHoverEnded(ICharacter character) { }

    public void OnSlotInserted(IGrabbableSlot slot)
    {
        Slot = slot;

        if (m_rigidbody != null)
            m_rigidbody.isKinematic = true;

        var attachPoint = slot.GetAttachPoint(this);
        // SetParent keeps the world pose, so the tweens below start from where the object already
        // is.
        if (attachPoint != null)
            Transform.SetParent(attachPoint, true);

        SlotInserted?.Invoke();

        // Stops any earlier slot tween first, so a previous insert cannot finish late and raise
        // SlotReached a second time. Both tweens run over _slotReachDuration, 0.25 s by default.
        Transform.DOKill();
        Transform.DOLocalRotateQuaternion(Quaternion.identity, _slotReachDuration);
        Transform.DOLocalMove(Vector3.zero, _slotReachDuration).OnComplete(() => SlotReached?.Invoke());
    }

    public void OnSlotRemoved(IGrabbableSlot slot)
    {
        // Only the slot reference and the physics change here. The object stays parented where the
        // insert put it.
        Slot = null;

        if (m_rigidbody != null)
            m_rigidbody.isKinematic = false;

        SlotRemoved?.Invoke();
    }
}
