// Stand-in for DOTween's shortcut extensions (DOTween package, UI, audio and TextMesh Pro modules): tweens on transforms, canvas groups, graphics and audio sources.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Make<Vector3, Vector3, VectorOptions>(() => target.localScale, v => target.localScale = v, endValue, duration, PlugSet.Vector, target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Make<Vector3, Vector3, VectorOptions>(() => target.localPosition, v => target.localPosition = v, endValue, duration, PlugSet.Vector, target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            DOTween.Make<Vector3, Vector3, VectorOptions>(() => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, EulerPlugin(mode), target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            DOTween.Make<Vector3, Vector3, VectorOptions>(() => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, EulerPlugin(mode), target);

        public static TweenerCore<Quaternion, Quaternion, NoOptions> DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            DOTween.Make<Quaternion, Quaternion, NoOptions>(() => target.localRotation, v => target.localRotation = v, endValue, duration, PlugSet.Rotation, target);

        public static TweenerCore<float, float, FloatOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration) =>
            DOTween.Make<float, float, FloatOptions>(() => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration, PlugSet.Float, target);

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.Make<float, float, FloatOptions>(() => target.alpha, a => target.alpha = a, endValue, duration, PlugSet.Float, target);

        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration) =>
            DOTween.Make<float, float, FloatOptions>(() => target.volume, v => target.volume = v, endValue, duration, PlugSet.Float, target);

        public static TweenerCore<float, float, FloatOptions> DOFade(this Graphic target, float endValue, float duration) =>
            DOTween.Make<float, float, FloatOptions>(() => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration, PlugSet.Alpha, target);

        /// <summary>
        /// WorldAxisAdd and LocalAxisAdd get the plain vector lerp here and tween to endValue as
        /// absolute angles, whereas DOTween adds endValue to the current rotation in those modes.
        /// </summary>
        private static Plugin<Vector3, Vector3> EulerPlugin(RotateMode mode) => mode == RotateMode.Fast ? PlugSet.ShortestEuler : PlugSet.Vector;
    }
}
