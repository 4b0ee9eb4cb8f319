/*
 * Chooses which of several configured visual variants of a grabbable object is shown, based on the
 * slot that a target object represents. A switcher holds a default state and a list of filters.
 * SetView picks the first filter whose car or slot check accepts the target, falls back to the
 * default otherwise, and toggles view, collider and holder objects so that only the chosen state
 * is active. Setup must run before SetView, because state data reads the Owner and Holders that
 * Setup assigns. Saving flattens every state's holder data into one list, default first and then
 * the filters in order, and loading consumes that list from the front in the same order.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using Dalmelix.Interactables.Slots;
using Dalmelix.Vehicles;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables.Outlines
{
    #region View

    [Serializable]
    public class GrabbableStateFilter : SlotFilter<GrabbableStateData>
    {
    }
    
    [Serializable]
    public class CarPartStateFilter : SlotFilter<CarPartStateData>
    {
    }
    #endregion
    
    #region Switchers
    [Serializable]
    public class GrabbableStateSwitcher : GrabbableStateSwitcher<GrabbableStateFilter, GrabbableStateData>
    {
    }
    
    [Serializable]
    public class CarPartStateSwitcher : GrabbableStateSwitcher<CarPartStateFilter, CarPartStateData>
    {
        #region Fields
        /// <summary>
        /// Stored so that a state which becomes active in a later SetView also receives the last
        /// quality given, not only the state active when SetQuality ran.
        /// </summary>
        private float _quality = 100;
        #endregion
        
        
        #region API
        public override void SetView(GameObject target)
        {
            base.SetView(target);
            // Re-applies the stored quality to whichever state SetView has just made active.
            Active?.SetQuality(_quality);
        }

        public void SetQuality(float quality)
        {
            _quality = quality;
            Active?.SetQuality(quality);
        }
        #endregion
    }
    
    /// <summary>
    /// TType pairs a filter with its state data. TValue is a class, so Active can be compared by
    /// reference and is null until the first SetView.
    /// </summary>
    [Serializable]
    public class GrabbableStateSwitcher<TType, TValue> : IGrabbableStateSwitcher
        where TType : SlotFilter<TValue>
        where TValue : class, IStateData
    {
        #region Properties
        public Grabbable Owner { get; private set; }
        
        public TValue Active { get; private set; }
        #endregion


        #region Fields
        [SerializeField] protected TValue _default;
        [SerializeField] protected List<TType> _states;
        
        /// <summary>
        /// Makes Setup run only once; later calls keep the first owner and do not bind holders
        /// again.
        /// </summary>
        private bool _initialized; 
        #endregion
        
        
        #region IGrabbableStateActivator
        public virtual void Setup(Grabbable owner)
        {
            if (_initialized)
                return;
            
            Owner = owner;
            
            // The default and every filtered state get the same owner. SetState reads
            // Owner.HoldersModule and iterates Holders, and both are only assigned through this
            // call.
            _default.Setup(Owner);
            foreach (var state in _states)
                state.State.Setup(Owner);

            _initialized = true;
        }
        
        public virtual void SetView(GameObject target)
        {
            // A default counts as valid only when both its view and its collider are assigned.
            // Without that, nothing is switched, not even a matching filtered state.
            if (!_default.IsValid)
                return;
            
            // The first matching filter in list order wins. A null target, or one that no filter
            // accepts, selects the default.
            var targetType = _states.Find(x => x.IsValid(target));
            var targetState = targetType != null ? targetType.State : _default;
            
            // Enabling the already active state again re-runs its holder logic, which depends on
            // Owner.IsInsideSlot at the time of the call.
            if (Active == targetState)
            {
                Active.SetState(true);
                return;
            }

            // On the first switch the prior visibility of every state is unknown, so all of them
            // are turned off. After that, only the previously active state needs hiding.
            if (Active == null)
            {
                _states.ForEach(x => x.State.SetState(false));
                _default.SetState(false);
            }
            else
            {
                Active.SetState(false);
            }
            
            Active = targetState;
            Active.SetState(true);
        }

        /// <summary>
        /// Each holder contributes one object[], with the default's holders first and then each
        /// filter's in list order. LoadState depends on this same order.
        /// </summary>
        public List<object[]> SaveState()
        {
            var data = new List<object[]>();
            
            _default.SaveState(data);
            foreach (var state in _states)
                state.State.SaveState(data);

            return data;
        }

        public void LoadState(List<object[]> data)
        {
            // The caller's list is consumed from the front and emptied as it goes. When the list
            // runs short, only the earliest holders are filled. For example, with two default
            // holders and three saved entries, one entry is left for the first filtered state.
            if (data == null || data.Count == 0)
                return;
            
            _default.LoadState(data);
            
            // Stops before any further state reads index 0 of an already empty list.
            if (data.Count == 0)
                return;
            
            foreach (var state in _states)
            {
                state.State.LoadState(data);
                if (data.Count == 0)
                    break;
            }
        }
        
        /// <summary>
        /// Fills in the holder lists of every state from their views when those lists are empty.
        /// </summary>
        public virtual void Validate(GameObject parent)
        {
            _default.Validate(parent);
            foreach (var state in _states)
                state.Validate(parent);
        }
        #endregion
    }
    #endregion
    
    #region View
    /// <summary>
    /// One visual variant of a grabbable: a view object, a collider object and holder objects,
    /// which SetState toggles together.
    /// </summary>
    [Serializable]
    public class GrabbableStateData : IStateData
    {
        #region Properties
        public GameObject View => _view;
        
        public Grabbable Owner { get; private set; }
        
        public List<IHolder> Holders { get; private set; }
        
        public List<Renderer> Renderers { get; private set; }
            
        public bool IsValid => _view != null && _collider != null;
        #endregion
        

        #region Fields
        [SerializeField] private List<Renderer> _renderers = new List<Renderer>();
        /// <summary>
        /// Objects expected to carry an IHolder component. Validate can fill this list from the
        /// view's children.
        /// </summary>
        [SerializeField] private List<GameObject> _holders = new List<GameObject>();
        [SerializeField] protected GameObject _view;
        [SerializeField] protected GameObject _collider;
        #endregion
        
        
        #region API
        /// <summary>
        /// Every holder object is deactivated here, whether or not it has an IHolder. Only those
        /// that do are bound to the grabbable and kept in Holders, the list that SetState,
        /// SaveState and LoadState use.
        /// </summary>
        public virtual void Setup(Grabbable grabbable)
        {
            Owner = grabbable;
            Holders = new List<IHolder>();
            foreach (var holderObject in _holders)
            {
                if (holderObject.TryGetComponent(out IHolder holder))
                {
                    holder.Bind(grabbable);
                    Holders.Add(holder);
                }
                
                holderObject.SetActive(false);
            }
        }
        
        public virtual void SetState(bool enabled)
        {
            _view.SetActive(enabled);
            _collider.SetActive(enabled);
            
            // Holders are shown only when the owner has a holders module and sits in a slot;
            // otherwise they stay hidden. Outside a slot, the module's bindings are cleared with
            // null.
            if (Owner.HoldersModule != null)
            {
                if (Owner.IsInsideSlot)
                {
                    foreach (var holder in Holders)
                        holder.gameObject.SetActive(enabled);
                    
                    // Only the state being enabled binds its holders, so after a switch the module
                    // refers to the new state's holders.
                    if (enabled)
                        Owner.HoldersModule.BindHolders(Holders);
                }
                else
                {
                    foreach (var holder in Holders)
                        holder.gameObject.SetActive(false);
                    
                    Owner.HoldersModule.BindHolders(null);
                }
            }
            else
            {
                foreach (var holder in Holders)
                    holder.gameObject.SetActive(false);
            }
        }
        
        public void SaveState(List<object[]> saveData)
        {
            if (Holders != null)
            {
                foreach (var holder in  Holders)
                    saveData.Add(holder.SaveState());
            }
        }
        
        /// <summary>
        /// Takes one entry per holder from the front of the shared list and removes it, so the next
        /// state starts where this one stopped.
        /// </summary>
        public void LoadState(List<object[]> saveData)
        {
            if (Holders == null)
                return;
            
            foreach (var holder in  Holders)
            {
                holder.LoadState(saveData[0]);
                saveData.RemoveAt(0);

                if (saveData.Count == 0)
                    break;
            }
        }

        public virtual void Validate(GameObject parent)
        {
            // Runs only when no holders are assigned, so a hand-picked list is kept.
            if (_view != null && (_holders == null || _holders.Count == 0))
                _holders = _view.GetComponentsInChildren<IHolder>().Select(x => x.gameObject).ToList();
        }
        #endregion
    }

    [Serializable]
    public class CarPartStateData : GrabbableStateData
    {
        #region Fields
        [SerializeField] private QualityView _qualityView = new QualityView();
        #endregion
        
        #region API
        /// <summary>
        /// Puts one shared material on every renderer of every LOD level in the view's LODGroup.
        /// When no material is returned for the quality, or the view has no LODGroup, the renderers
        /// keep their current materials.
        /// </summary>
        public void SetQuality(float quality)
        {
            var targetMaterial = _qualityView.GetMaterial(quality);
            if (targetMaterial != null)
            {
                if (_view.TryGetComponent(out LODGroup lodGroup))
                {
                    var lods = lodGroup.GetLODs();
                    for (var i = 0; i < lods.Length; i++)
                    {
                        foreach (var renderer in lods[i].renderers)
                        {
                            if (renderer)
                                renderer.sharedMaterial = targetMaterial;
                            else
                                Debug.Log("<color=#e310ea>EMPTY RENDERER IN LOD GROUP FOR: " + Owner.gameObject.name + " </color>");
                        }
                    }
                }
                else
                {
                    Debug.Log("<color=#e310ea>COULD NOT FIND LOD GROUP FOR: " + Owner.gameObject.name + " </color>");
                }
            }

        }
        #endregion
    }
    #endregion
    
    #region Views
    public class GrabbableView : IStateGrabbableView<GrabbableStateSwitcher>
    {
        
    }
    
    /// <summary>
    /// Maps a quality value to one of three materials.
    /// </summary>
    [Serializable]
    public class QualityView
    {
        #region Classes
        [Serializable]
        private class ViewInstance
        {
            public float MaxQuality;
            public Material Material;
        }
        #endregion
        
        
        #region Fields
        [SerializeField] private List<ViewInstance> _instances = new List<ViewInstance>();
        #endregion
        
        
        #region API
        /// <summary>
        /// Requires exactly three entries; any other count returns null. The quality is first
        /// mapped through the game's parts quality ranges. A result of about 1 picks the third
        /// material. A result of 0 or less picks the first, falling back to the second when the
        /// first is unset. Anything else, such as 0.5, picks the second, falling back to the third.
        /// </summary>
        public Material GetMaterial(float quality)
        {
            if (_instances.Count != 3)
                return null;
            
            var mappedQuality = MELRALIX.Game.Instance.Database.Settings.PartsQualityRanges.EvaluateQuality(quality);
            
            if (Mathf.Approximately(mappedQuality, 1))
                return _instances[2].Material;
            
            if (mappedQuality <= 0)
                return _instances[0].Material ? _instances[0].Material : _instances[1].Material;

            return _instances[1].Material ? _instances[1].Material : _instances[2].Material;
        }
        #endregion
    }
    #endregion
    
    #region Filters
    /// <summary>
    /// Accepts a target only if it has a CarPartSlot. After that it accepts any such slot when _any
    /// is set, a slot whose car equals or descends from a listed identifier, or an internal slot
    /// whose parent part matches a listed car.
    /// </summary>
    [Serializable]
    class CarFilter
    {
        #region Fields
        [SerializeField] private bool _any;
        [SerializeField] private List<CarIdentifier> _targets;
        #endregion
        
        
        #region API
        public bool IsValid(GameObject target)
        {
            CarPartSlot slot;
            if (target == null || !target.TryGetComponent(out slot))
                return false;

            if (_any)
                return true;
            
            // With _any off and no target list, every target is rejected.
            if (_targets == null)
                return false;
            
            if (slot.Car != null && _targets.Any(x => x.IsEqualOrChild(slot.Car.Identifier)))
                return true;
            
            if (slot.IsInternalSlot && _targets.Any(x => slot.ParentPart.Part.IsCarMatching(x)))
                return true;
            
            return false;
        }
        #endregion
    }
    
    /// <summary>
    /// Accepts a target only if it has an ItemSlot. Unless _any is set, the slot's identifier must
    /// also equal one of the listed identifiers.
    /// </summary>
    [Serializable]
    class SlotFilter
    {
        #region Fields
        [SerializeField] private bool _any;
        [SerializeField] private List<SlotIdentifier> _targets;
        #endregion

        
        #region API
        public bool IsValid(GameObject target)
        {
            ItemSlot slot;
            if (target == null || !target.TryGetComponent(out slot))
                return false;

            if (_any)
                return true;

            if (slot.Identifier == null)
                return false;
            
            return _targets.Any(x => slot.Identifier == x);
        }
        #endregion
    }
    
    
    /// <summary>
    /// Pairs a state with the rule that decides when it applies. The mode selects which of the two
    /// filters is consulted, and any other mode never matches.
    /// </summary>
    [Serializable]
    public class SlotFilter<T> where T : IStateData
    {
        #region Properties
        public T State => _state;
        #endregion
        
        
        #region Fields
        [SerializeField] private FilterMode _mode;
        [SerializeField] private CarFilter _carFilter;
        [SerializeField] private SlotFilter _slotFilter;
        [SerializeField] private T _state;
        #endregion

        
        #region API
        public bool IsValid(GameObject target)
        {
            return _mode switch
            {
                FilterMode.Car => _carFilter.IsValid(target),
                FilterMode.Item => _slotFilter.IsValid(target),
                _ => false
            };
        }
        
        /// <summary>
        /// Only the state is validated; the filters are left as they are.
        /// </summary>
        public virtual void Validate(GameObject parent)
        {
            _state.Validate(parent);
        }
        #endregion
    }
    #endregion
}
