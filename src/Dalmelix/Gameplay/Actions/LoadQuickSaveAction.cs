/*
 * Gameplay action that asks the game's save manager to load the quick save, with no checks of its
 * own.
 */
using Dalmelix.Save;
using MELRALIX;
using System;
using UnityEngine;

namespace Dalmelix.Gameplay.Actions
{
    [Serializable]
    public class LoadQuickSaveAction : IGameplayAction
    {
        public void Invoke()
        {
            Game.Instance.SaveManager.LoadQuickSave();
        }
    }
}
