/*
 * Binds the in-game window adapter to SaveGameWindowUI and its Config.
 */
using UnityEngine.Events;
using UnityEngine.InputSystem;
using PolymindGames.InputSystem;
using PolymindGames.UISystem;

namespace Simplicity.SaveSystem.UI
{
    public class InGameSaveGameWindowUIAdapter : InGameWindowAdapterUI<SaveGameWindowUI, SaveGameWindowUI.Config>
    {
    }
}
