using Dalmelix.Interactables;
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Sell Item")]
    public class SellItemConditionTrigger : BaseQuestConditionTrigger
    {
        [SerializeField] private bool _any = true;
        [SerializeField] private SellingBehaviour _sellingBehaviour;
        [SerializeField] CarPart _soldPart;
        
        public override void OnTriggerEnabled() => _sellingBehaviour.OnItemSold.AddListener(OnItemSold);

        public override void OnTriggerDisabled() => _sellingBehaviour.OnItemSold.RemoveListener(OnItemSold);

        void OnItemSold(ScriptableObject item)
        {
            // With _any set every sale counts; otherwise only _soldPart does, and a sold
            // item that is not a CarPart never matches.
            if (_any || (item is CarPart part && _soldPart == part))
                OnConditionMeet();
        }
    }
}
