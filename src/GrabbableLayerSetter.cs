/*
 * Moves a grabbable's listed collider objects onto a chosen layer while it is held and puts their
 * original layers back on drop. The component also offers their colliders as a collider source.
 * Start records each source object's starting layer and gathers the colliders on it. The handlers
 * are hooked to the grab and drop events of the Grabbable on the same object, which Awake fetches
 * before OnEnable subscribes.
 */
using System.Collections.Generic;
using Dalmelix.Interactables;
using ExtendedColliders3D;
using UnityEngine;

public class GrabbableLayerSetter : MonoBehaviour, ICollidersSource
{
    [SerializeField] private List<GameObject> m_CollidersSource = new List<GameObject>();
    /// <summary>
    /// This is assigned straight to GameObject.layer, so it must be a layer index from 0 to 31.
    /// </summary>
    [SerializeField] private int m_GrabbedLayer;

    /// <summary>
    /// Keeps the layer each source had at Start. A source listed twice is recorded only once.
    /// </summary>
    private readonly Dictionary<GameObject, int> _defaultLayers = new Dictionary<GameObject, int>();
    private readonly List<Collider> _colliders = new List<Collider>();
    private Grabbable m_Grabbable;

    public List<GameObject> CollidersSource => m_CollidersSource;
    public LayerMask ActiveLayerMask
    {
        get
        {
            // Reports the layer mask of the first collider's object. With no colliders it returns
            // -1, a mask with every bit set.
            if (_colliders.Count > 0)
            {
                return _colliders[0].gameObject.GetPhysicsLayerMask();
            }
            else
                return -1;
        }
    }

    public IEnumerable<Collider> GetColliders()
    {
        return _colliders;
    }

    private void Awake()
    {
        m_Grabbable = GetComponent<Grabbable>();
    }

    private void Start()
    {
        foreach (GameObject source in m_CollidersSource)
        {
            // Start records layers only once, so sources added later are never restored by
            // ResetCollisionLayers.
            if(!_defaultLayers.ContainsKey(source))
                _defaultLayers.Add(source, source.layer);
            // Only colliders on the source object itself are taken, not those on its children.
            var c = source.GetComponents<Collider>();
            if(c.Length>0)
                _colliders.AddRange(c);
        }
    }

    

    private void OnEnable()
    {
        m_Grabbable.OnGrabbed += OnStartGrab;
        m_Grabbable.OnDropped += OnStopGrab;
    }

    private void OnDisable()
    {
        m_Grabbable.OnGrabbed -= OnStartGrab;
        m_Grabbable.OnDropped -= OnStopGrab;
    }

    public void SetCollidersState(bool enable)
    {
        foreach (Collider col in _colliders)
        {
            col.enabled = enable;
        }
    }

    public void OnStartGrab()
    {
        SetCollisionLayer(m_GrabbedLayer);
    }

    public void OnStopGrab()
    {
        ResetCollisionLayers();
    }

    private void SetCollisionLayer(int layer)
    {
        // Every listed source moves to the grabbed layer, but the reset below touches only the
        // sources recorded at Start.
        foreach (GameObject source in m_CollidersSource)
        {
            source.layer = layer;
        }
    }

    private void ResetCollisionLayers()
    {
        foreach (KeyValuePair<GameObject, int> source in _defaultLayers)
        {
            source.Key.layer = source.Value;
        }
    }

    /// <summary>
    /// Rebuilds the source list from scratch. It takes objects with non-trigger colliders in this
    /// hierarchy, then adds any object carrying ExtendedColliders3D even if its colliders are
    /// triggers. Contains keeps each object in the list once.
    /// </summary>
    private void SetupColliders()
    {
        if (m_CollidersSource == null)
            m_CollidersSource = new List<GameObject>();
        
        m_CollidersSource.Clear();
        var colliders = GetComponentsInChildren<Collider>();
        foreach (Collider col in colliders)
        {
            if (!col.isTrigger && !m_CollidersSource.Contains(col.gameObject))
            {
                m_CollidersSource.Add(col.gameObject);
            }
        }

        var extendedColliders = GetComponentsInChildren<ExtendedColliders3D.ExtendedColliders3D>();
        foreach (ExtendedColliders3D.ExtendedColliders3D col in extendedColliders)
        {
            if (!m_CollidersSource.Contains(col.gameObject))
            {
                m_CollidersSource.Add(col.gameObject);
            }
        }
    }
}
