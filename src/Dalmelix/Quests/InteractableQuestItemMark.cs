/*
 * Forwards a quest-item on/off flag to the `IInteractableEffect` component on the same GameObject.
 * `Reset` fills the reference in the editor, and `MarkAsQuestItem` looks it up on first use if it
 * is still unset.
 */
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Quests
{
    [DisallowMultipleComponent]
    public class InteractableQuestItemMark : MonoBehaviour, IQuestItem
    {

        [SerializeField]
        private IInteractableEffect _interactableEffect;

        private void Reset()
        {
            _interactableEffect = GetComponent<IInteractableEffect>();
        }

        public void MarkAsQuestItem(bool state)
        {
            // The lazy lookup covers components added without running `Reset`, such as when the
            // component is added at runtime.
            if (_interactableEffect == null)
                _interactableEffect = GetComponent<IInteractableEffect>();
            _interactableEffect.MarkQuestItem(state);
        }
    }
}
