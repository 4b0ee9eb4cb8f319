/*
 * Moves a tool's view toward the point a use raycast hits and back to its rest pose otherwise, and
 * reports when it has come close enough to count as snapped. An IUsingEvents component on the same
 * object supplies the hit and finish events. Update moves the view first, then checks the snap
 * distance.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    public class PositionToolSnapper : MonoBehaviour, IToolSnapper
    {
        [SerializeField] protected Transform _toolView;
        [SerializeField] protected float _leringSpeed;
        [SerializeField] protected float _snappingTreshold;
        [SerializeField] protected float _offset;
        
        protected bool _isUsing;
        
        private bool _isSnapped;
        protected Vector3 _hitPosition;
        protected Quaternion _hitRotation;
        
        public Transform View => _toolView;
        public bool IsSnapped => _isSnapped;
        /// <summary>
        /// MoveTowards lands exactly on its target, so once the view is back the local position is
        /// zero and this becomes true.
        /// </summary>
        public bool IsInDefaultPosition => _toolView.localPosition.sqrMagnitude < float.Epsilon;

        protected virtual void OnEnable()
        {
            if (TryGetComponent<IUsingEvents>(out var events))
            {
                events.TargetHit += OnUseHit;
                events.UsingFinished += OnUsingFinished;
            }
        }

        protected virtual void OnDisable()
        {
            if (TryGetComponent<IUsingEvents>(out var events))
            {
                events.TargetHit -= OnUseHit;
                events.UsingFinished -= OnUsingFinished;
            }
        }

        public virtual void OnUseHit(bool hasHit, RaycastHit hit)
        {
            if (!hasHit)
            {
                _isUsing = false;
                _isSnapped = false;
                
                return;
            }

            _isUsing = true;
            // The target sinks _offset into the surface against the normal: a hit at (2,0,3) with
            // an upward normal and offset 0.1 gives (2,-0.1,3).
            _hitPosition = hit.point - hit.normal * _offset;
            // The view's forward is turned to point out along the surface normal.
            _hitRotation = Quaternion.LookRotation(hit.normal, Vector3.up);
        }

        public void OnUsingFinished()
        {
            _isUsing = false;
            _isSnapped = false;
        }

        private void Update()
        {
            LerpTool();

            if (_isUsing)
            {
                float distance = Vector3.Distance(_toolView.position, _hitPosition);
                
                // Snapping latches, staying set until a miss or OnUsingFinished clears it, even if
                // the view drifts away.
                if (!_isSnapped && distance < _snappingTreshold)
                {
                    _isSnapped = true;
                }
            }
        }

        protected virtual void LerpTool()
        {
            if (!_isUsing)
            {
                // The return works in local space toward the parent's origin, whereas the chase
                // below works in world space.
                _toolView.localPosition = Vector3.MoveTowards(_toolView.localPosition, Vector3.zero, Time.deltaTime * _leringSpeed);
                _toolView.localRotation = Quaternion.RotateTowards(_toolView.localRotation, Quaternion.identity, 360 * Time.deltaTime * _leringSpeed);
                
                return;
            }

            // A speed of 2 moves 2 units and turns 720 degrees per second.
            _toolView.position = Vector3.MoveTowards(_toolView.position, _hitPosition, Time.deltaTime * _leringSpeed);
            _toolView.rotation = Quaternion.RotateTowards(_toolView.rotation, _hitRotation, 360 * Time.deltaTime * _leringSpeed);
        }
    }   
}
