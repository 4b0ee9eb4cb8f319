/*
 * Defines the contract for mess sources: each appends its MessEntity items to a shared output
 * list. The base class converts a quality score into mess points.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.Mess
{
    public interface IMessComputer
    {
        void ComputeMess(List<MessEntity> output);
    }

    public abstract class BaseMessComputer : MonoBehaviour, IMessComputer
    {
        public abstract void ComputeMess(List<MessEntity> output);

        /// <summary>
        /// A negative quality returns failedMess, and a quality of about 1 returns 0. Otherwise the
        /// result is rounded up: with max 10 and quality 0.25, Lerp gives 7.5, so the result is 8.
        /// </summary>
        protected virtual float ComputePoints(float quality, float maxQualityMess, float failedMess)
        {
            if (quality < 0f)
            {
                return failedMess;
            }

            if (Mathf.Approximately(quality, 1f))
            {
                return 0f;
            }

            return Mathf.Ceil(Mathf.Lerp(maxQualityMess, 0f, quality));
        }
    }
}
