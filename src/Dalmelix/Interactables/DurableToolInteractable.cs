using UnityEngine;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// A tool target that takes several full uses: each completed use wears it, and it is
    /// depleted when worn out.
    /// </summary>
    public class DurableToolInteractable : SimpleToolInteractable
    {
        [SerializeField] private ToolDurability _durability = new();

        public float Durability => _durability.Durability;

        protected override bool OnProgressCompleted()
        {
            _durability.Consume();
            if (_durability.Has)
            {
                ResetProgress();
                return false;
            }

            return true;
        }
    }
}
