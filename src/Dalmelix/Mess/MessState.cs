/*
 * Mess levels; Bonus is set to 3, which leaves the value 2 unnamed.
 */
namespace Dalmelix.Mess
{
    public enum MessState
    {
        Normal,
        Critical,
        Bonus=3
    }
}
