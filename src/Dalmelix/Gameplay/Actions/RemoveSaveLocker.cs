/*
 * Gameplay action that removes the given GameObject from the save manager's lockers, undoing what
 * SetSaveLocker adds.
 */
using MELRALIX;
using System;
using UnityEngine;

namespace Dalmelix.Gameplay.Actions
{
    [Serializable]
    public class RemoveSaveLocker : IGameplayAction
    {
        [SerializeField] private GameObject _locker;

        // IGameplayAction

        public void Invoke()
        {
            var saveManager = Game.Instance.SaveManager;
            saveManager.RemoveLocker(_locker);
        }
    }
}
