/*
 * Mess thresholds used to grade a finished job, price its penalty and place a marker on a
 * three-zone gauge. With the defaults, mess up to 20 is Perfect, up to 45 is Good, above 45 is
 * Tragedy, and 100 is the tracked ceiling.
 */
using UnityEngine;

namespace Dalmelix.UI
{
    [CreateAssetMenu(menuName = "Gameplay/Jobs/Create Mess Config")]
    public class MessConfig : ScriptableObject
    {
        public float MaximalPerfectMess = 20;
        public float MaximalAcceptableMess = 45;
        public float MaximalTrackedMess = 100;

        public Vector2 PanelMessPositions = Vector2.zero;
        public Sprite View;

        public bool IsMessInRange(float mess)
        {
            return mess >= 0 && mess <= MaximalTrackedMess;
        }

        public float CalculateNormalizedMess(float mess)
        {
            return Mathf.InverseLerp(0, MaximalTrackedMess, mess);
        }

        public CompleteGrade CalculateGrade(float mess)
        {
            if (mess <= MaximalPerfectMess)
                return CompleteGrade.Perfect;

            if (mess <= MaximalAcceptableMess)
                return CompleteGrade.Good;

            return CompleteGrade.Tragedy;
        }

        public PenaltyData CalculatePenalty(float mess, int money, int bonus)
        {
            var penaltyData = new PenaltyData();
            // The penalty mess is rolled uniformly between 0 and the actual mess. With a mess of
            // 0, both ratios below are 0, because InverseLerp returns 0 for an empty range.
            penaltyData.Mess = Random.Range(0f, mess);
            penaltyData.NormalizedPenalty = Mathf.InverseLerp(0f, MaximalTrackedMess, penaltyData.Mess);
            penaltyData.NormalizedRangeAmount = Mathf.InverseLerp(0f, mess, penaltyData.Mess);

            // Below 20 nothing is charged. Below 45 the charge is a share of bonus scaled by
            // NormalizedPenalty: a roll of 30 with bonus 50 gives 15. Otherwise it is the full
            // bonus plus money scaled over 45..100: a roll of 72.5 with money 200 and bonus 50
            // gives 150.
            penaltyData.Money = penaltyData.Mess < MaximalPerfectMess ?
                0 : 

                penaltyData.Mess < MaximalAcceptableMess ?
                Mathf.RoundToInt(Mathf.Lerp(0, bonus, penaltyData.NormalizedPenalty)) :
                bonus + Mathf.RoundToInt(Mathf.Lerp(0, money, Mathf.InverseLerp(MaximalAcceptableMess, MaximalTrackedMess, penaltyData.Mess)));

            return penaltyData;
        }

        public float CalculateNormalizedMessPosition(float mess)
        {
            // Each zone maps piecewise: 0..20 to 0..x, 20..45 to x..y, and 45..100 to y..1,
            // clamped. With x 0.2 and y 0.45, a mess of 30 sits at 0.3.
            if (mess < MaximalPerfectMess)
            {
                float nomralized = Mathf.InverseLerp(0, MaximalPerfectMess, mess);
                return Mathf.Lerp(0, PanelMessPositions.x, nomralized);
            }

            if (mess < MaximalAcceptableMess)
            {
                float nomralized = Mathf.InverseLerp(MaximalPerfectMess, MaximalAcceptableMess, mess);
                return Mathf.Lerp(PanelMessPositions.x, PanelMessPositions.y, nomralized);
            }

            float normalizedTragedy = Mathf.Clamp01(Mathf.InverseLerp(MaximalAcceptableMess, MaximalTrackedMess, mess));
            return Mathf.Lerp(PanelMessPositions.y, 1, normalizedTragedy);
        }
    }
}
