/*
 * Holds uint coverage counts for total, original paint, fresh fill, fresh paint and visible metal,
 * plus a dirty flag and an update time.
 */
namespace MELRALIX
{
    public struct CoverageStatistics
    {
        public uint Total;
        public uint OriginalPaint;
        public uint FreshFill;
        public uint FreshPaint;
        public uint MetalVisible;

        public bool IsDirty;
        public float UpdateTime;
    }
}
