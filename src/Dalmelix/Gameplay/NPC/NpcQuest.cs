using System.Linq;
using Dalmelix.Managers;
using Dalmelix.Quests;
using Dalmelix.Quests.Speeches;
using UnityEngine;

namespace Dalmelix.Gameplay.NPC
{
    /// <summary>
    /// A quest an NPC hands out: offered through the owner's quests behaviour while enabled; giving
    /// it plays the dialogue and starts the quest once. A quest the quests manager holds as accepted
    /// or completed counts as given, so a loaded game does not give it again.
    /// </summary>
    public class NpcQuest : MonoBehaviour
    {
        [SerializeField] private NpcPlayer _owner;
        [SerializeField] private Quest _quest;
        [SerializeField] private DialogueSO _dialogue;
        [SerializeField] private bool _track = true;

        private INpcQuestsBehaviour _questsBehaviour;
        private bool _given;

        public Quest Quest => _quest;
        public bool WasGiven => _given || _quest != null && GameplayManager.TryGetManager(out IQuestsManager quests) &&
            (quests.GetCompletedQuestsIDs().Contains(_quest.UniqueID) || quests.GetAcceptedQuests().Any(p => p.Quest == _quest));

        private void OnEnable()
        {
            if (_owner == null || WasGiven) return;

            if (_owner.IsInitialized) Register();
            else _owner.Initialized += Register;
        }

        private void OnDisable()
        {
            if (_owner != null)
                _owner.Initialized -= Register;

            _questsBehaviour?.UnregisterQuestInteraction(this);
        }

        public void Give()
        {
            if (WasGiven) return;

            _given = true;
            _questsBehaviour?.UnregisterQuestInteraction(this);

            if (_dialogue != null && _owner.TryGetBehaviour(out INpcDialoguesBehaviour dialogues))
                dialogues.Talk(_dialogue);

            if (_quest != null && GameplayManager.TryGetManager(out IQuestsManager questsManager))
                questsManager.StartQuest(_quest, _track);
        }

        private void Register()
        {
            _owner.Initialized -= Register;

            if (_owner.TryGetBehaviour(out _questsBehaviour))
                _questsBehaviour.RegisterQuestInteraction(this);
        }
    }
}
