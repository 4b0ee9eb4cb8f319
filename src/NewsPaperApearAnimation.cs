/*
 * Plays an entrance animation on a UI RectTransform: it grows from zero scale, spins about Z, and
 * follows a spline path, all starting together. Prepare resets the target to the path start, and
 * Play calls it before building a fresh DOTween sequence. When the sequence finishes, the stored
 * reference is cleared and AnimationCompleted is raised.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Splines;

public class NewsPaperApearAnimation : MonoBehaviour
{
    [SerializeField] private RectTransform _target;
    [SerializeField] private SplineContainer _movementPath;

    [SerializeField] float _movementDuration = 1.25f;

    [SerializeField] float _rotationAmount = 1080;
    [SerializeField] float _rotationDuration = 1.25f;
    [SerializeField] Ease _rotationEase = Ease.Linear;

    [SerializeField] float _scaleDuration = 1.25f;
    [SerializeField] Ease _scaleEase = Ease.Linear;
    private Sequence _sequence;

    public event UnityAction AnimationCompleted;

    public void Prepare()
    {
        // Stops any running sequence so two sequences never drive the target at once.
        if (_sequence != null)
            _sequence.Kill();

        // Spline 0 at t = 0 is converted from world to the container's local space, and its x and
        // y become the anchored position.
        Vector3 startPos = _movementPath.transform.InverseTransformPoint(_movementPath.EvaluatePosition(0, 0f));
        _target.localScale = Vector3.zero;
        _target.localRotation = Quaternion.identity;
        _target.anchoredPosition = new Vector2(startPos.x, startPos.y);
    }

    public void Play()
    {
        Prepare();

        _sequence = DOTween.Sequence();

        // All three tweens are inserted at time 0, so the sequence lasts as long as the longest
        // one: with the defaults that is 1.25 s.
        _sequence.Insert(0, _target.DOScale(Vector3.one, _scaleDuration).SetEase(_scaleEase));

        // The rotation is relative to the current angle, and FastBeyond360 allows more than one
        // turn: 1080 degrees gives three full turns.
        _sequence.Insert(0, _target.DORotate(Vector3.forward * _rotationAmount, _rotationDuration, RotateMode.FastBeyond360).SetRelative(true).SetEase(_rotationEase));

        float dt = 0;
        // A plain float runs from 0 to 1 over the movement duration; each update samples the
        // spline at that value.
        _sequence.Insert(0, DOTween.To(() => dt, x => dt = x, 1f, _movementDuration).OnUpdate(() =>
        {
            Vector3 pos = _movementPath.transform.InverseTransformPoint(_movementPath.EvaluatePosition(dt));
            _target.anchoredPosition = new Vector2(pos.x, pos.y);
        }));

        _sequence.OnComplete(() =>
        {
            _sequence = null;
            AnimationCompleted?.Invoke();
        });
        _sequence.SetAutoKill(true);
        _sequence.Play();
    }
}
