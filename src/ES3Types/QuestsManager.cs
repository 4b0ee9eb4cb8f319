/*
 * Saves and restores the quest manager's quest lists, quest marks, tracked quest and any extra
 * ISaveableComponent data. Writing stores each collection under its own key and records the
 * tracked quest only as its identifier string. Reading collects every value into locals first,
 * each defaulting to an empty collection, and hands them all to LoadState in one call at the end.
 * This rebuilds the manager from a complete set even when keys are missing. The tracked quest is
 * turned back into a Quest object by looking up that identifier in the game's scriptable database.
 */
using Dalmelix.Quests;
using Simplicity.Save;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Scripting;

namespace ES3Types
{
    [Preserve]
    [ES3Properties("_activeQuests", "_completedQuests", "_trackedQuestProgress")]
    public class ES3UserType_QuestsManager : ES3ComponentType
    {
        public static ES3Type Instance;
        public ES3UserType_QuestsManager() : base(typeof(QuestsManager)) 
        { 
            Instance = this;
            priority = 1;
        }

        protected override void WriteComponent(object obj, ES3Writer writer)
        {
            QuestsManager instance = (QuestsManager)obj;

            // Save accepted quests
            writer.WriteProperty("_activeQuests", instance.AcceptedQuests);

            // Save active quest marks
            writer.WriteProperty("_activeQuestMarks", instance.ActiveQuestMarks);

            // Save activated quests
            writer.WriteProperty("_activatedQuests", instance.ActivatedQuests);

            // Save completed quests
            writer.WriteProperty("_completedQuests", instance.CompletedQuests);

            // Save tracked quest
            if (instance.HasTrackedQuest)
            {
                // Only the tracked quest's identifier is written, not the quest object; on load it
                // is looked up again, so the identifier has to stay the same between saving and
                // loading.
                var trackedQuest = instance.GetTrackedQuest();
                writer.WriteProperty("_trackedQuest", trackedQuest.Quest.UniqueID.Identifier);
            }

            // Save component data if implements ISaveableComponent
            if (obj is ISaveableComponent capturer)
            {
                // Extra member data is written only when SaveMembers returns non-null, so a
                // component with nothing extra adds no key.
                var componentData = capturer.SaveMembers();
                if (componentData != null)
                    writer.WriteProperty(componentDataPropertyName, componentData);
            }
        }

        /// <summary>
        /// Writes the same keys in the same order as WriteComponent, awaiting each write;
        /// ReadComponent serves both, so the two writers must be kept in step.
        /// </summary>
        protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
        {
            QuestsManager instance = (QuestsManager)obj;

            // Save accepted quests
            await writer.WritePropertyAsync("_activeQuests", instance.AcceptedQuests);

            // Save active quest marks
            await writer.WritePropertyAsync("_activeQuestMarks", instance.ActiveQuestMarks);

            // Save activated quests
            await writer.WritePropertyAsync("_activatedQuests", instance.ActivatedQuests);

            // Save completed quests
            await writer.WritePropertyAsync("_completedQuests", instance.CompletedQuests);

            // Save tracked quest
            if (instance.HasTrackedQuest)
            {
                var trackedQuest = instance.GetTrackedQuest();
                await writer.WritePropertyAsync("_trackedQuest", trackedQuest.Quest.UniqueID.Identifier);
            }

            // Save component data if implements ISaveableComponent
            if (obj is ISaveableComponent capturer)
            {
                var componentData = capturer.SaveMembers();
                if (componentData != null)
                    await writer.WritePropertyAsync(componentDataPropertyName, componentData);
            }
        }

        protected override void ReadComponent<T>(ES3Reader reader, object obj)
        {
            // Each local starts empty, so LoadState receives non-null collections even for keys
            // that are absent from the save.
            List<QuestProgressData> questList = new List<QuestProgressData>();
            HashSet<string> activeQuestMarks = new HashSet<string>();
            HashSet<string> completedQuestsIds = new HashSet<string>();
            List<string> activatedQuestsIds = new List<string>();
            // Stays null when no tracked quest was saved or its identifier is empty; LoadState
            // then receives null.
            Quest trackedQuest = null;

            QuestsManager instance = (QuestsManager)obj;
            foreach (string propertyName in reader.Properties)
            {
                switch (propertyName)
                {
                    case "_activeQuests":
                        // The null-coalescing fallback also covers a key that is present but
                        // stored as null.
                        questList = reader.Read<List<QuestProgressData>>() ?? new List<QuestProgressData>();
                        break;
                    case "_activeQuestMarks":
                        activeQuestMarks = reader.Read<HashSet<string>>() ?? new HashSet<string>();
                        break;
                    case "_activatedQuests":
                        completedQuestsIds = reader.Read<HashSet<string>>() ?? new HashSet<string>();
                        break;
                    case "_completedQuests":
                        activatedQuestsIds = reader.Read<List<string>>() ?? new List<string>();
                        break;
                    case "_trackedQuest":
                        var trackedQuestId = reader.Read<string>();
                        // An empty identifier is treated the same as having no tracked quest.
                        if (!string.IsNullOrEmpty(trackedQuestId))
                        {
                            // The database lookup runs while the save is still being read, so the
                            // database has to be reachable at that point.
                            trackedQuest = MELRALIX.Game.Instance.Database.Scriptables.Get<Quest>(trackedQuestId);
                        }
                        break;
                    // Extra member data is passed on at once rather than collected, so it is
                    // applied before LoadState runs.
                    case componentDataPropertyName:
                        object componentData = reader.Read<object>();
                        if (obj is ISaveableComponent capturer && componentData != null)
                            capturer.LoadMembers(componentData);
                        break;
                    default:
                        // Unknown keys are skipped so the reader stays aligned with the next
                        // property.
                        reader.Skip();
                        break;
                }
            }

            // Apply basic state
            instance.LoadState(questList, activeQuestMarks, completedQuestsIds, activatedQuestsIds, trackedQuest);
        }
    }

    public class ES3UserType_QuestsManagerArray : ES3ArrayType
    {
        public static ES3Type Instance;

        /// <summary>
        /// Instance is read when this constructor runs, so the component serializer must exist
        /// first for the element serializer to be non-null.
        /// </summary>
        public ES3UserType_QuestsManagerArray() : base(typeof(QuestsManager[]), ES3UserType_QuestsManager.Instance)
        {
            Instance = this;
        }
    }
}
