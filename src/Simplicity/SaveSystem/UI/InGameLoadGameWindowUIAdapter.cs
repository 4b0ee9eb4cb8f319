/*
 * Binds the in-game window adapter to LoadGameWindowUI and its Config.
 */
using UnityEngine.Events;
using UnityEngine.InputSystem;
using PolymindGames.InputSystem;
using PolymindGames.UISystem;

namespace Simplicity.SaveSystem.UI
{
    public class InGameLoadGameWindowUIAdapter : InGameWindowAdapterUI<LoadGameWindowUI, LoadGameWindowUI.Config>
    {
    }
}
