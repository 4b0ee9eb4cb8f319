/*
 * Result of MessConfig.CalculatePenalty; Has is true only when some money is charged.
 */
namespace Dalmelix.UI
{
    public class PenaltyData
    {
        public float Mess;
        public float NormalizedPenalty;
        public float NormalizedRangeAmount;
        public int Money;

        public bool Has => Money > 0;
    }
}
