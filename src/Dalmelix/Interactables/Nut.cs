/*
 * A tool-driven fastener whose continuous Progress runs from 0 (loose) to 1 (mounted). Use is
 * called repeatedly while a tool is applied; each call moves Progress toward 1 or 0 at a rate set
 * by Duration, frame time and the tool's multiplier. Every Progress assignment re-poses View by
 * lerping from an offset in the NutPrefab config to the origin. Registered filters gate use, and
 * rust blocks only loosening, though a WD40Tool can still pass CanBeUsed on a rusted nut.
 * SaveState and LoadState round-trip Progress and the rust flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using PolymindGames.InventorySystem;
using PolymindGames.InputSystem.Behaviours;
using PolymindGames;

namespace Dalmelix.Interactables
{
    public class Nut : MonoBehaviour, IToolInteractable, IHolder, IRustable
    {
        /// <summary>
        /// Colliders that SetTriggerState enables or disables as a group.
        /// </summary>
        [SerializeField] private List<Collider> m_InteractionTriggers = new List<Collider>();
        
        [Header("Setup")]
        [SerializeField, ScriptableSelector(false)] private NutPrefab _source = null;
        
        [Space]
        [Header("View")]
        public Transform View;
        public InteractionMode InteractionMode;
        public int Steps;
        /// <summary>
        /// Seconds for a full sweep at multiplier 1; with 2 seconds at 60 fps, each Use call moves
        /// Progress by about 0.0083.
        /// </summary>
        public float Duration;

        [SerializeField] 
        private bool m_IsRusted = false;
        [SerializeField]
        private Transform m_RustRemoveTransform = null;

        private float _progress;
        private readonly List<IHolderStateFilter> _filters = new List<IHolderStateFilter>();

        private bool m_IsHovered = false;

        //----------------------------------------------------------------------------------------//

        public float Progress
        {
            get
            {
                return _progress;
            }

            // The setter stores the value as given, without clamping, and re-poses the view every
            // time.
            set
            {
                _progress = value;

                UpdateNutPosition();
            }
        }

        /// <summary>
        /// Both checks use approximate equality, so between the ends IsMounted and IsDemounted are
        /// both false.
        /// </summary>
        public bool IsMounted => Mathf.Approximately(Progress, 1f);

        public bool IsDemounted => Mathf.Approximately(Progress, 0f);

        public bool WasUsed { get; private set; } = false;

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Quality is the raw progress, so a half-tightened nut reports 0.5.
        /// </summary>
        public float Quality => Progress;

        public event UnityAction Initialized;

        public event UnityAction HoverEnter;

        public event UnityAction HoverExit;

        public event UnityAction Mounted;

        public event UnityAction Demounted;

        public event UnityAction<float> Moved;

        public event UnityAction Blinking;

        public event UnityAction<bool> RustChanged;

        public Grabbable Owner { get; private set; }

        public bool IsRusted
        {
            get => m_IsRusted;
            // RustChanged fires from the setter only in play mode.
            set
            {
                m_IsRusted = value;
                if (Application.isPlaying)
                    UpdateRustState();
            }
        }

        public Transform RustRemoveTransform => m_RustRemoveTransform;

        //----------------------------------------------------------------------------------------//

        public bool InteractionEnabled
        {
            get
            {
                // An empty filter list leaves interaction enabled.
                foreach (var filter in _filters)
                {
                    if (!filter.IsActive(this))
                        return false;
                }

                return true;
            }
        }

        public void Bind(Grabbable owner)
        {
            Owner = owner;
        }

        public void AddFilter(IHolderStateFilter filter)
        {
            _filters.Add(filter);
        }
        public void RemoveFilter(IHolderStateFilter filter)
        {
            _filters.Remove(filter);
        }

        /// <summary>
        /// Unlike the IsRusted setter, Setup raises RustChanged regardless of play mode, so
        /// listeners learn the current rust state on initialization.
        /// </summary>
        public void Setup(float progress)
        {
            Progress = progress;

            UpdateNutPosition();
            UpdateRustState();

            IsInitialized = true;
            Initialized?.Invoke();
        }

        public void BlinkBlocking()
        {
            Blinking?.Invoke();
        }
        public void SetTriggerState(bool enable)
        {
            m_InteractionTriggers.ForEach(x => x.enabled = enable);
        }

        public bool IsToolValid(WorkshopTool tool)
        {
            // A tool without an IItemIdentifier component is never valid.
            if (tool.TryGetComponent(out IItemIdentifier identifier) == false)
                return false;

            // Loop through every valid tool and try to find a match.
            return _source.Config.RequiredTool.Exists(x => identifier.Has(x));
        }

        public bool CanBeUsed(WorkshopTool tool)
        {
            // A rusted nut accepts a WD40Tool even when filters fail, while other tools need every
            // filter active; in both cases the tool must match a required definition.
            return ((IsRusted && tool is WD40Tool) || InteractionEnabled) && IsToolValid(tool);
        }

        public bool Use(WorkshopTool tool, UseAction useAction)
        {
            // Use itself checks only the filters, so the WD40 exception in CanBeUsed does not
            // carry over here.
            if (InteractionEnabled == false)
                return false;

            // Tools that are not InteractableWorkshopTool work at the base rate, multiplier 1.
            var toolMultiplier = tool is InteractableWorkshopTool interactableTool ? interactableTool.InteractionMultiplier : 1f;
            // Kept so the end events fire only on the call that actually reaches an end.
            var oldProgress = Progress;

            // Lerp nut position
            if (useAction == UseAction.Use && Mathf.Approximately(Progress, 1f) == false)
            {
                // MoveTowards never overshoots, so Progress lands exactly on 1 and IsMounted holds
                // from then on.
                Progress = Mathf.MoveTowards(Progress, 1f, (1f / Duration) * toolMultiplier * Time.deltaTime);
            }
            else if (useAction == UseAction.AltUse && Mathf.Approximately(Progress, 0f) == false && !IsRusted)
            {
                // Loosening is refused while rusted; tightening is not.
                Progress = Mathf.MoveTowards(Progress, 0f, (1f / Duration) * toolMultiplier * Time.deltaTime);
            }
            else
            {
                // Returns true even when nothing moved, for example at an end stop or on a rusted
                // nut with AltUse.
                return true;
            }

            // Check if was used
            WasUsed = true;
            // WasUsed is set and Moved is raised on every call that reaches this point, even when
            // the frame step was zero.
            Moved?.Invoke(Progress);

            // If nut was Demounted use event.
            if (!Mathf.Approximately(oldProgress, Progress) && Mathf.Approximately(Progress, 0f))
            {
                // Demounted fires once, on the call where Progress reaches 0 from a different
                // value.
                Demounted?.Invoke();
            }
            else if (!Mathf.Approximately(oldProgress, Progress) && Mathf.Approximately(Progress, 1f))
            {
                // Mounted fires once, on the call where Progress reaches 1.
                Mounted?.Invoke();
            }

            return true;
        }

        /// <summary>
        /// No filter check happens here, beyond the one CanBeUsed itself does.
        /// </summary>
        public void OnHoverEnter(WorkshopTool tool)
        {
            if (CanBeUsed(tool))
            {
                m_IsHovered = true;
                HoverEnter?.Invoke();
            }
        }
        public void OnHoverExit(WorkshopTool tool)
        {
            // Ignores exits that had no matching accepted enter.
            if (m_IsHovered == false)
                return;

            m_IsHovered = false;
            HoverExit?.Invoke();
        }

        //----------------------------------------------------------------------------------------//

        private void UpdateNutPosition()
        {
            // With Angle 90 and RotationAxis (0,0,1), progress 0 gives euler (0,0,90), progress
            // 0.5 gives (0,0,45) and progress 1 gives zero; position follows the same rule with
            // MovementAxis times Length.
            View.localEulerAngles = Vector3.Lerp(_source.Config.RotationAxis * _source.Config.Angle, Vector3.zero, Progress);
            View.localPosition = Vector3.Lerp(_source.Config.MovementAxis * _source.Config.Length, Vector3.zero, Progress);
        }

        private void UpdateRustState()
        {
            // Reports the current flag to listeners.
            RustChanged?.Invoke(IsRusted);
        }
        private void MakeRusted()
        {
            // Goes through the setter, so RustChanged fires in play mode.
            IsRusted = true;
        }

        //----------------------------------------------------------------------------------------//

        private void UpdateNutConfig()
        {
        }
        
        private void ClearView()
        {
	        // Walks backwards because DestroyImmediate removes each child at once and would shift
	        // higher indices.
	        for (var i = View.childCount - 1; i >= 0; i--)
	        {
		        DestroyImmediate(View.GetChild(i).gameObject);
	        }
        }

        //----------------------------------------------------------------------------------------//
        public object[] SaveState() => new object[] { Progress, IsRusted };
        /// <summary>
        /// Index 0 holds progress and index 1 the rust flag, the same order SaveState writes.
        /// </summary>
        public void LoadState(object[] data)
        {
            if (data == null || data.Length == 0)
                return;

            for (var i = 0; i < data.Length; i++)
            {
                switch(i)
                {
                    case 0: // Progress
                        // Progress must be a boxed float, so other numeric types are skipped;
                        // Setup raises RustChanged with the old flag before index 1 applies the
                        // saved one and raises it again.
                        if (data[i] is float progress)
                            Setup(progress);
                        break;
                    case 1: // rusted
                        if (data[i] is bool rusted)
                            IsRusted = rusted;

                        break;
                }
            }
        }

        //----------------------------------------------------------------------------------------//
        GameObject IBehaviour.gameObject => gameObject;
        /// <summary>
        /// Explicit IBehaviour members forward to the component's own gameObject and transform.
        /// </summary>
        Transform IBehaviour.transform => transform;
    }
}
