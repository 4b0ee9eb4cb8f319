/*
 * Serialized settings for the dismantle condition: a duration, the removed fraction that counts as
 * full progress, and money rewards per reached progress stage.
 */
namespace Dalmelix.Quests.Conditions
{
  using System.Collections.Generic;
  using UnityEngine;

  [System.Serializable]
  public class DismantleQuestConfig
  {
    [System.Serializable]
    public class DismantlingStage
    {
      [Range(0f, 1f)]
      public float Progress = 0f;
      public int Money = 0;
    }
    
    public float Duration = 0f;

    [Range(0f, 1f)]
    public float ProgressToComplete = 0.9f;
    
    public List<DismantlingStage> Stages = new();
  }
}
