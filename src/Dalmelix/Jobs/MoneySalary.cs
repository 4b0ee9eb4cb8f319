/*
 * Money rewards paid through ICurrencyManager. MoneySalary pays a fixed amount or, in auto mode,
 * the owning Job's computed value, which Setup caches in _amount. Apply can replace the base
 * amount and add extra money through keys in the data dictionary. BonusMoneySalary pays a bonus
 * that, in auto mode, is the job value times the bonus multiplier from settings, and
 * CalculateBonus scales it by how messy the car is. Both learn their owner only through
 * OnValidate.
 */
using System;
using System.Collections.Generic;
using Dalmelix.Managers;
using UnityEngine;

namespace Dalmelix.Jobs
{
    [Serializable]
    public class MoneySalary : ISalary
    {
        [SerializeField] private ScriptableObject _owner;

        [SerializeField] private bool _autoSalary;
        [SerializeField] private int _amount;

        private int _autoSalaryPreview;

        public int Amount
        {
            get
            {
                // In auto mode Amount recomputes the value on every read, but Apply pays the
                // cached _amount, so Setup must run before Apply for the auto value to be paid.
                if (_autoSalary == false || _owner is not Job job)
                    return _amount;

                return job.CalculateJobValue();
            }
        }

        public int LastAppliedAmount { get; private set; } = 0;

        public void Setup()
        {
            if (_autoSalary == false)
                return;

            if (_owner is Job job)
            {
                _amount = job.CalculateJobValue();
            }
        }
        public virtual void Apply(Dictionary<string, object> data)
        {
            int additionalMoney = 0;
            int jobSalary;
            // "override_money" replaces the base salary; the stored object is unboxed straight to
            // int, so any other boxed type throws.
            if (data.TryGetValue("override_money", out object overrideSalaryValue))
            {
                jobSalary = (int)overrideSalaryValue;
            }
            else
            {
                jobSalary = _amount;
            }

            // "additional_money" is added on top of either the base salary or the override.
            if (data.TryGetValue("additional_money", out object additionalMoneyValue))
            {
                additionalMoney = (int)additionalMoneyValue;
            }

            // Without a currency manager no money is added, yet LastAppliedAmount still records
            // the sum.
            if (GameplayManager.TryGetManager<ICurrencyManager>(out var currencyManager))
            {
                currencyManager.AddMoney(jobSalary + additionalMoney);
            }

            LastAppliedAmount = jobSalary + additionalMoney;
        }

        public void OnValidate(ScriptableObject root)
        {
            _owner = root;
        }

        private void SetupSalary()
        {
        }
    }

    [Serializable]
    public class BonusMoneySalary : ISalary
    {
        [SerializeField] private ScriptableObject _owner;

        [SerializeField] private bool _autoSalary;
        [SerializeField] private int _amount;

        private int _autoSalaryPreview;

        public int Amount
        {
            get
            {
                if (_autoSalary == false || _owner is not Job job)
                    return _amount;

                // Floored: a job value of 45 with multiplier 0.3 gives 13.5, so the bonus is 13.
                return Mathf.FloorToInt(job.CalculateJobValue() * MELRALIX.Game.Instance.Database.Settings.JobBonusSalaryMultiplier);
            }
        }

        public void Setup()
        {
        }
        public void Apply(Dictionary<string, object> data)
        {
            int bonusMoney = 0;
            // "override_bonus" replaces the bonus; otherwise Amount is read live, so an auto bonus
            // is recalculated at payout.
            if (data.TryGetValue("override_bonus", out object bonusMoneyObject))
            {
                bonusMoney = (int)bonusMoneyObject;
            }
            else
            {
                bonusMoney = Amount;
            }

            // A bonus of zero or less pays nothing.
            if (bonusMoney > 0 && GameplayManager.TryGetManager<ICurrencyManager>(out var currencyManager))
            {
                currencyManager.AddMoney(bonusMoney);
            }
        }

        public int CalculateBonus(float normalizedMess)
        {
            // Lerp clamps normalizedMess to 0..1: with Amount 20, a value of 0.25 gives 5 and a
            // value of 1 gives 20.
            return Mathf.RoundToInt(Mathf.Lerp(0, Amount, normalizedMess));
        }

        public void OnValidate(ScriptableObject root)
        {
            _owner = root;
        }

        private void SetupSalary()
        {
        }
    }
}
