using MELRALIX.Audio;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Managers
{
    /// <summary>
    /// The player's money. The starting balance is the serialized value; a loaded game sets it
    /// through SetMoney. The change sound is muted while any audio locker is held.
    /// </summary>
    public class CurrencyManager : MonoBehaviour, ICurrencyManager
    {
        [SerializeField] private int _money;
        [SerializeField] private AudioReference _moneyChangedAudio;

        private readonly StringLocker _audioLocker = new StringLocker();

        public int Money => _money;

        public event UnityAction<int> MoneyChanged;

        public void Setup()
        {
        }

        public void SetMoney(int amount)
        {
            _money = Mathf.Max(0, amount);
            MoneyChanged?.Invoke(_money);
        }

        public void AddMoney(int amount)
        {
            if (amount == 0)
                return;

            SetMoney(_money + amount);
            PlayAudio();
        }

        /// <summary>
        /// Refuses, changing nothing, when the amount is negative or more than the balance.
        /// </summary>
        public bool ConsumeMoney(int amount)
        {
            if (amount < 0 || amount > _money)
                return false;

            if (amount == 0)
                return true;

            SetMoney(_money - amount);
            PlayAudio();
            return true;
        }

        public void LockAudio(string locker) => _audioLocker.AddLocker(locker);

        public void UnlockAudio(string locker) => _audioLocker.RemoveLocker(locker);

        private void PlayAudio()
        {
            if (!_audioLocker.IsLocked && _moneyChangedAudio != null && _moneyChangedAudio.IsValid)
                _moneyChangedAudio.Play();
        }
    }
}
