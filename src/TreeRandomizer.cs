/*
 * Animator state behaviour that sets a random blend value on entering the state and again each
 * time playback completes another loop.
 */
using UnityEngine;

public class TreeRandomizer : StateMachineBehaviour
{
    public string blendParam = "TalkingBlend";
    public int motionCount = -1;

    int _loopCount;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _loopCount = 0;
        // The int overload of Random.Range excludes the maximum, so motionCount 4 yields 0 to 3.
        animator.SetFloat(blendParam, Mathf.Round(Random.Range(0, motionCount)));
    }

    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Example: normalizedTime 2.3 gives loopIndex 2, which exceeds a stored 1 and triggers one
        // new pick.
        var loopIndex = Mathf.FloorToInt(stateInfo.normalizedTime);

        if (loopIndex > _loopCount)
        {
            _loopCount = loopIndex;
            animator.SetFloat(blendParam, Mathf.Round(Random.Range(0, motionCount)));
        }
    }
}
