/*
 * Generic condition on a coverable paintable target. On each Updated event it compares cover
 * progress against _amount, meeting the condition when progress rises to _amount (Higher) or falls
 * to it (Lower), then refreshes stage progress.
 */
using Dalmelix.Interactables;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
  public abstract class CoverablePaintableChangedConditionTrigger<T> : BaseQuestConditionTrigger where T : CoverablePaintableBehaviour
  {
    public enum Mode
    {
      Higher,
      Lower
    }
    
    public override void OnTriggerEnabled()
    {
      _target.Updated += OnSignPaintChanged;
    }

    public override void OnTriggerDisabled()
    {
      _target.Updated -= OnSignPaintChanged;
    }

    public override void UpdateStageProgress(ref StageProgress progress)
    {
      float progressValue = _target.GetCoverProgress();
      // Progress runs from 0 up to _amount in Higher mode and from 1 down to _amount in Lower
      // mode; with _amount 0.5 in Lower mode, a cover of 0.75 gives 0.5, shown as 50 of 100.
      float min = _mode == Mode.Higher ? 0 : 1;
      float max = _amount;

      progress.Total += 100;
      progress.Completed += Mathf.FloorToInt(Mathf.InverseLerp(min, max, progressValue) * 100f);
    }

    private void OnSignPaintChanged()
    {
      switch (_mode)
      {
        case CoverablePaintableChangedConditionTrigger<T>.Mode.Higher when _target.GetCoverProgress() >= _amount:
        case CoverablePaintableChangedConditionTrigger<T>.Mode.Lower when _target.GetCoverProgress() <= _amount:
          OnConditionMeet();
          break;
      }

      RequestProgressUpdate();
    }

    [SerializeField]
    [Range(0f, 1f)]
    private float _amount = 0.5f;

    [SerializeField]
    private T _target;

    [SerializeField]
    private Mode _mode;
  }
}
