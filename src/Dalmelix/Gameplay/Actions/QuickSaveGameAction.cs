/*
 * Gameplay action that quick-saves at once when the save manager allows saving. Otherwise it hands
 * Invoker a condition and a callback, so the quick save runs when saving becomes allowed.
 */
using Dalmelix.Save;
using MELRALIX;
using System;
using UnityEngine;

namespace Dalmelix.Gameplay.Actions
{
    [Serializable]
    public class QuickSaveGameAction : IGameplayAction
    {
        public void Invoke()
        {
            if (Game.Instance.SaveManager.IsSavingAllowed)
            {
                Game.Instance.SaveManager.QuickSave();
            }
            else
            {
                Invoker.InvokeWhen(() => Game.Instance.SaveManager.IsSavingAllowed, () => Game.Instance.SaveManager.QuickSave());
            }
        }
    }
}
