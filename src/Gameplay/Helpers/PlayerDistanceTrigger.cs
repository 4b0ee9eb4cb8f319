/*
 * Raises enter and exit events when the local player crosses a radius around this object. It
 * checks once per second instead of every frame. The player's transform comes from
 * Player.LocalPlayer on enable and is refreshed through LocalPlayerChanged.
 */
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Gameplay.Helpers
{
    public class PlayerDistanceTrigger : MonoBehaviour
    {
        [SerializeField] private float _distance = 25f;
        [SerializeField] private UnityEvent _onEnter;
        [SerializeField] private UnityEvent _onExit;

        private bool _isInside;
        private Transform _playerTransform;

        private void OnEnable()
        {
            Player.LocalPlayerChanged += OnPlayerChanged;

            if (Player.LocalPlayer)
                _playerTransform = Player.LocalPlayer.transform;
            
            // First check after one second, then every second while enabled; CancelInvoke in
            // OnDisable stops it.
            InvokeRepeating(nameof(CheckDistance), 1f, 1f);
        }

        private void OnDisable()
        {
            CancelInvoke();
            _playerTransform = null;
            Player.LocalPlayerChanged -= OnPlayerChanged;
        }
        
        private void OnPlayerChanged(Player player)
        {
            // A null player is ignored, so the previous transform stays in use.
            if (player != null)
                _playerTransform = player.transform;
        }

        private void CheckDistance()
        {
            if (_playerTransform == null)
                return;
            
            // Compares squared lengths to avoid a square root: with _distance 25, inside means
            // under 625.
            var isInside = (transform.position - _playerTransform.position).sqrMagnitude < _distance * _distance;

            // Fires only on a change of state, so standing inside invokes _onEnter once, not every
            // second.
            if (isInside && !_isInside)
            {
                _isInside = true;
                _onEnter?.Invoke();
            }
            else if (!isInside && _isInside)
            {
                _isInside = false;
                _onExit?.Invoke();
            }
        }
    }
}
