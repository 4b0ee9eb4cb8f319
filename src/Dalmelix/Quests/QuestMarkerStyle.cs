/*
 * Quest types fixed at values 0 to 2, and marker styles that include an Auto choice.
 */
using UnityEngine;

namespace Dalmelix.Quests
{
    public enum QuestType
    {
        Non = 0,
        MainStory = 1,
        Side = 2,
    }

    public enum QuestMarkerStyle
    {
        Default,
        MainQuest,
        SideQuest,
        Dialogue,
        Auto,
    }
}
