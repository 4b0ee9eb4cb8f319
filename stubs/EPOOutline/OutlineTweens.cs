// Stand-in for the Easy Performant Outline package's DOTween integration: tweens of an outline's parameters.
using EPOOutline;

namespace DG.Tweening
{
    public static class OutlineTweenExtensions
    {
        public static Tweener DODilateShift(this Outlinable.OutlineProperties target, float endValue, float duration)
        {
            return DOTween.To(() => target.DilateShift, x => target.DilateShift = x, endValue, duration).SetTarget(target);
        }

        public static int DOKill(this Outlinable.OutlineProperties target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }
    }
}
