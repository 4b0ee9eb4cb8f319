using System.Collections.Generic;

namespace Dalmelix.Managers
{
    /// <summary>
    /// A set of lock holders kept by reference; locked while any holder remains. Holders that
    /// were destroyed no longer count.
    /// </summary>
    public class Locker
    {
        private readonly HashSet<UnityEngine.Object> _lockers = new HashSet<UnityEngine.Object>();

        public bool IsLocked
        {
            get
            {
                _lockers.RemoveWhere(x => x == null);
                return _lockers.Count > 0;
            }
        }

        public void AddLocker(UnityEngine.Object locker)
        {
            if (locker != null)
                _lockers.Add(locker);
        }

        public void RemoveLocker(UnityEngine.Object locker)
        {
            _lockers.Remove(locker);
        }
    }
}
