using System.Collections.Generic;

namespace Dalmelix.Mess
{
    public interface IMessComputer
    {
        /// <summary>
        /// Fills a list the caller owns instead of returning one, so the list can be reused.
        /// </summary>
        void ComputeMess(List<MessEntity> output);
    }
}
