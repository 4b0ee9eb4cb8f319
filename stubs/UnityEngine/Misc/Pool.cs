// Stand-in for Unity's UnityEngine.Pool.ObjectPool (engine): a real stack-based pool.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    /// <summary>
    /// Reuses objects through a stack. Get pops a released object or calls the creation function.
    /// Release pushes the object back until the stack holds maxSize objects and hands any extra to
    /// the destroy action. Clear or Dispose passes every held object to the destroy action.
    /// </summary>
    public class ObjectPool<T> : IDisposable where T : class
    {
        private readonly Stack<T> m_Inactive;
        private readonly Func<T> m_Create;
        private readonly Action<T> m_OnGet;
        private readonly Action<T> m_OnRelease;
        private readonly Action<T> m_OnDestroy;
        private readonly bool m_CollectionCheck;
        private readonly int m_MaxSize;
        private int m_CountAll;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (createFunc == null) throw new ArgumentNullException(nameof(createFunc));
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            m_Inactive = new Stack<T>(defaultCapacity);
            m_Create = createFunc;
            m_OnGet = actionOnGet;
            m_OnRelease = actionOnRelease;
            m_OnDestroy = actionOnDestroy;
            m_CollectionCheck = collectionCheck;
            m_MaxSize = maxSize;
        }

        public T Get()
        {
            T element;
            if (m_Inactive.Count == 0)
            {
                element = m_Create();
                m_CountAll++;
            }
            else
            {
                element = m_Inactive.Pop();
            }
            m_OnGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            if (m_CollectionCheck && m_Inactive.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            m_OnRelease?.Invoke(element);
            if (m_Inactive.Count < m_MaxSize)
            {
                m_Inactive.Push(element);
            }
            else
            {
                m_CountAll--;
                m_OnDestroy?.Invoke(element);
            }
        }

        public void Clear()
        {
            foreach (T element in m_Inactive) m_OnDestroy?.Invoke(element);
            m_Inactive.Clear();
            m_CountAll = 0;
        }

        public void Dispose() => Clear();
    }
}
