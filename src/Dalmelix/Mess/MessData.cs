/*
 * Collects the mess entries from all computers. GetTotal adds Normal and Critical amounts,
 * subtracts Bonus amounts and never goes below 0. HasBlockers reports whether any entry is
 * Critical. Both methods iterate the list directly, so a MessData with a null list throws unless
 * IsValid is checked first.
 */
using System.Collections.Generic;
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Mess
{
    public struct MessData
    {
        public readonly List<MessEntity> Mess;
        public readonly bool IsValid => Mess != null && Mess.Count > 0;

        public readonly float GetTotal()
        {
            var sumCounter = new SumCounter<float>();

            foreach (var messEntity in Mess)
            {
                // Example: Normal 5 plus Critical 3 minus Bonus 10 gives -2, which the floor below
                // turns into 0.
                sumCounter.Add(messEntity.State == MessState.Bonus ? -messEntity.Amount : messEntity.Amount);
            }

            return Mathf.Max(0f, sumCounter.Sum);
        }

        public readonly bool HasBlockers()
        {
            foreach (var messEntity in Mess)
            {
                if (messEntity.State == MessState.Critical)
                {
                    return true;
                }
            }

            return false;
        }

        public MessData(List<MessEntity> mess) => Mess = mess;
    }

    public struct MessEntity
    {
        public float Amount;
        public MessState State;
        public MessType Mess;
        public object[] MessArgs;

        public MessEntity(float amount, MessState state, MessType mess, params object[] args)
        {
            Amount = amount;
            State = state;
            Mess = mess;
            MessArgs = args;
        }

        /// <summary>
        /// MessArgs, such as a container or slot name, are passed to the localized description as
        /// its arguments.
        /// </summary>
        public string GenerateDescription() => Mess.Description.GetLocalizedString(MessArgs);
    }
}
