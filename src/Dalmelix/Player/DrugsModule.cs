/*
 * Tracks the character's alcohol level, which rises from drinks or direct additions and drains
 * each frame, and maps it to an intoxication fraction that drives a post-processing volume and,
 * through the shared DrugsConfiguration this module binds to while enabled, other systems.
 * Reaching _passOutAmount starts a pass-out: a gameplay event fires and 1.5 seconds later Clear
 * resets everything to sober. A lock amount from SetLockAmount stops alcohol from moving past the
 * target and disables passing out.
 */
using Dalmelix.Fluids;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using Dalmelix.Managers;

namespace Dalmelix.Player
{
    public class DrugsModule : CharacterBehaviour, IDrugsModule
    {
        public event UnityAction OnDrinking;
        public event UnityAction OnPassOut;
        
        public bool IsPassingOut { get; private set; }
        public float AlcoholAmount { get; set; }
        public float PassOutAmount => _passOutAmount;
        /// <summary>
        /// InverseLerp clamps, so with 3 and 100, alcohol 51.5 gives 0.5, anything below 3 gives 0
        /// and anything above 100 gives 1, well before the 300 pass-out level.
        /// </summary>
        public float Intoxication => Mathf.InverseLerp(_minimalAlcohol, _maximalAlcohol, AlcoholAmount);

        [SerializeField] private Volume _drunkVolume;
        [SerializeField] private UniqueIdentifierSO _passOutEvent;
        [SerializeField] private float _minimalAlcohol = 3;
        [SerializeField] private float _maximalAlcohol = 100;
        [SerializeField] private float _passOutAmount = 300;
        [SerializeField] private float _decreasingSpeed = 0.5f;

        private DrugsConfiguration DrugsConfig => MELRALIX.Game.Instance.Database.Settings.Drugs;

        /// <summary>
        /// Any negative value means no lock; ResetLockAmount writes -1.
        /// </summary>
        private float _targetAlcoholAmount = -1;
        private bool _canGetSober = true;
        private bool _canGetDrunk = true;
        private bool _canPassOut = true;
        protected override void OnBehaviourEnabled()
        {
            DrugsConfig.BindModule(this);
        }
        protected override void OnBehaviourDisabled()
        {
            DrugsConfig.BindModule(null);
        }

        public void Drink(Fluid fluid)
        {
            if (IsPassingOut)
                return;

            foreach (FluidBuilder fluidBuilder in fluid.Builders)
            {
                if (fluidBuilder.FluidData.Properties.Alcohol > 0 && _canGetDrunk)
                {
                    // Alcohol is read as a percentage of the fluid amount: strength 40 in 50 units
                    // adds 20. The lock flag comes from the last Update, so one drink can carry
                    // the level past the target.
                    AlcoholAmount += fluidBuilder.FluidData.Properties.Alcohol * fluidBuilder.Amount / 100;
                }
            }
            OnDrinking?.Invoke();
            // The pass-out check runs even when the fluid held no alcohol.
            if (_canPassOut && AlcoholAmount >= _passOutAmount)
                PassOut();
        }

        public void AddAlcohol(float amount)
        {
            if (IsPassingOut)
                return;

            // Unlike Drink, this ignores the lock flag and adds directly.
            AlcoholAmount += amount;
            if (_canPassOut && AlcoholAmount >= _passOutAmount)
                PassOut();
        }

        private void Update()
        {
            if (IsPassingOut)
                return;

            // With a lock, alcohol only rises while below the target and only falls while above
            // it, so it settles there; without one, all three flags are true.
            _canGetDrunk = _targetAlcoholAmount < 0 || AlcoholAmount < _targetAlcoholAmount;
            _canGetSober = _targetAlcoholAmount < 0 || AlcoholAmount > _targetAlcoholAmount;
            _canPassOut = _targetAlcoholAmount < 0;

            if (Mathf.Approximately(AlcoholAmount, 0))
                return;

            // At 0.5 per second, a minute of play drains 30 units.
            if (_canGetSober)
                AlcoholAmount = Mathf.Max(0, AlcoholAmount - _decreasingSpeed * Time.deltaTime);

            _drunkVolume.weight = Intoxication;
        }
        
        private void PassOut()
        {
            // Set first so Drink, AddAlcohol and Update all do nothing during the 1.5 second delay
            // before Clear.
            IsPassingOut = true;
            GameplayManager.GetManager<IGameplayEventsManager>(out var eventsManager);
            eventsManager.Invoke(_passOutEvent);
            Invoke(nameof(Clear), 1.5f);
            OnPassOut?.Invoke();
        }

        private void Clear()
        {
            // Clear zeroes the level no matter what lock is active.
            AlcoholAmount = 0;
            _drunkVolume.weight = 0;
            IsPassingOut = false;
        }

        public void SetLockAmount(float amount)
        {
            // Update applies the new target to the flags on the next frame.
            _targetAlcoholAmount = amount;
        }

        public void ResetLockAmount()
        {
            SetLockAmount(-1);
        }

    }
}
