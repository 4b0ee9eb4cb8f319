/*
 * Adds a DOTween shortcut that tweens one blend shape weight of a SkinnedMeshRenderer from its
 * current weight to an end value.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

public static class DOTweenShorcutsExtension
{
    public static TweenerCore<float, float, DG.Tweening.Plugins.Options.FloatOptions> DOBlendShape(this SkinnedMeshRenderer target, int blendIndex, float endValue, float duration)
    {
        var t = DOTween.To(() => target.GetBlendShapeWeight(blendIndex), x => target.SetBlendShapeWeight(blendIndex, x), endValue, duration);
        // Registering the renderer as target lets target-based calls such as DOKill on it find
        // this tween.
        t.SetTarget(target);
        return t;
    }
}
