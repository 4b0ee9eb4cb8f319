/*
 * Binds the in-game window adapter to ModalWindowUI and its Config.
 */
using UnityEngine.Events;
using UnityEngine.InputSystem;
using PolymindGames.InputSystem;
using PolymindGames.UISystem;

namespace Simplicity.SaveSystem.UI
{
    public class InGameModalWindowUIAdapter : InGameWindowAdapterUI<ModalWindowUI, ModalWindowUI.Config>
    {
    }
}
