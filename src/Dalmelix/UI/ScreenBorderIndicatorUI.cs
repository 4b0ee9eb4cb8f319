/*
 * Edge-of-screen marker for one target transform. Each frame it projects the target through the
 * camera cached in OnEnable. A target that is in front of the camera and inside the screen fades
 * the marker out. Any other target fades it in and places it where the line from the screen centre
 * toward the target meets a rectangle inset by _screenBoundsOffset. The centre and bounds are also
 * cached in OnEnable.
 */
using Dalmelix.Quests;
using UnityEngine;

namespace Dalmelix.UI
{
    public class ScreenBorderIndicatorUI : MonoBehaviour
    {
        [SerializeField] private float _screenBoundsOffset = 50f; // offset from the screen bounds
        [SerializeField] private float _fadeDuration = .3f; 
        [SerializeField] private RectTransform _indicatorUI = null!;
        [SerializeField] private CanvasGroup _canvasGroup = null!;

        [SerializeField] private Quests.QuestMarkIconUI _view = null!;
        
        private Camera _mainCamera;
        private Vector3 _screenCentre;
        private Vector3 _screenBounds;

        private Transform? _target;
        private bool _visible;

        private void Update()
        {
            // Without a target, the marker is hidden at once instead of fading.
            if (_target == null || _indicatorUI == null)
            {
                _canvasGroup.alpha = 0f;
                return;
            }
            
            
            // Alpha moves by deltaTime / _fadeDuration per frame, so a full fade lasts
            // _fadeDuration seconds. It uses the visibility set on the previous frame.
            _canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha,
                _visible ? 1f : 0f, Time.deltaTime / _fadeDuration);
            
            var screenPosition = _mainCamera.WorldToScreenPoint(_target.position);

            // is on screen
            if (screenPosition.z > 0 && screenPosition.x > 0 && screenPosition.x < Screen.width && screenPosition.y > 0 &&
                screenPosition.y < Screen.height)
            {
                _visible = false;
                return;
            }

            _visible = true;
            // With a 1920x1080 screen and an offset of 50, the centre is (960, 540) and the bounds
            // are (910, 490). A target at relative (2000, 500) has slope 0.25 and lands at (1870,
            // 767.5). A target at (100, 1000) has slope 10, first gives y 9100, is clamped to (49,
            // 490) and lands at (1009, 1030).
            GetIndicatorPosition(ref screenPosition, _screenCentre, _screenBounds);
            _indicatorUI.position = screenPosition;
        }

        private void OnEnable()
        {
            _canvasGroup.alpha = 0;
            _mainCamera = Camera.main;
            _screenCentre = new Vector3(Screen.width, Screen.height, 0) / 2;
            _screenBounds = new Vector3(_screenCentre.x - _screenBoundsOffset, _screenCentre.y - _screenBoundsOffset,
                _screenCentre.z);
        }

        private void OnDisable()
        {
            // Clearing the target means a reused indicator stays hidden until SetTarget is called
            // again.
            _target = null;
            _canvasGroup.alpha = 0;
        }

        public void SetTarget(Transform target)
        {
            if (target == null)
            {
                _visible = false;
                _target = null;
                return;
            }
            
            _target = target;
        }

        public void SetStyle(QuestMarkerStyle style) => _view.Set(style);

        private void GetIndicatorPosition(ref Vector3 screenPosition, Vector3 screenCentre, Vector3 screenBounds)
        {
            // behind the player, invert the screen position
            screenPosition -= screenCentre;
            if (screenPosition.z < 0) screenPosition *= -1;

            // calculate angle between screenPosition and screen bounds
            var angle = Mathf.Atan2(screenPosition.y, screenPosition.x);
            var slope = Mathf.Tan(angle);

            // check right and left
            if (screenPosition.x > 0)
                screenPosition = new Vector3(screenBounds.x, screenBounds.x * slope, 0);
            else screenPosition = new Vector3(-screenBounds.x, -screenBounds.x * slope, 0);

            // check top and bottom
            if (screenPosition.y > screenBounds.y)
                screenPosition = new Vector3(screenBounds.y / slope, screenBounds.y, 0);
            else if (screenPosition.y < -screenBounds.y)
                screenPosition = new Vector3(-screenBounds.y / slope, -screenBounds.y, 0);

            // add back the screen centre
            screenPosition += screenCentre;
        }
    }
}
