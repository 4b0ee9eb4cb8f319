/*
 * Public handlers for an item slot's attach, detach and container-insert sounds. They subscribe to
 * nothing themselves, so each plays only when it is called.
 */
using Dalmelix.Interactables.Slots;
using PolymindGames.InventorySystem;
using UnityEngine;

namespace Dalmelix.Audio
{
    public class ItemSlotAudio : MonoBehaviour
    {
        [SerializeField] private ItemSlot _slot;

        [SerializeField] private MELRALIX.Audio.AudioReference _attachAudio;

        [SerializeField] private MELRALIX.Audio.AudioReference _detachAudio;

        public void OnAttached(IGrabbable grabbable)
        {
            // The attach sound needs a grabbable that was grabbed. A null grabbable, or one placed
            // without being grabbed, stays silent.
            if (grabbable != null && grabbable.WasGrabbed)
            {
                _attachAudio.Play(transform.position, false);
            }
        }

        public void OnDetached(IGrabbable grabbable)
        {
            // The detach sound plays for any argument, including null.
            _detachAudio.Play(transform.position, false);
        }
        
        public void OnContainerInserted(ItemDefinition item)
        {
            _attachAudio.Play(transform.position, false);
        }
        
        private void Reset()
        {
            _slot = GetComponent<ItemSlot>();
        }
    }
}
