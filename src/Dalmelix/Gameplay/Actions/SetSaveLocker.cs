/*
 * Gameplay action that registers the given GameObject as a locker with the save manager.
 * RemoveSaveLocker takes it off again.
 */
using MELRALIX;
using System;
using UnityEngine;

namespace Dalmelix.Gameplay.Actions
{
    [Serializable]
    public class SetSaveLocker : IGameplayAction
    {
        [SerializeField] private GameObject _locker;

        // IGameplayAction

        public void Invoke()
        {
            var saveManager = Game.Instance.SaveManager;
            saveManager.AddLocker(_locker);
        }
    }
}
