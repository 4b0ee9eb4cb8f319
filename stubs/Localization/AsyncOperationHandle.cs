// Stand-in for Unity's ResourceManagement AsyncOperationHandle (Addressables/Localization packages): an operation that is already done.
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        public AsyncOperationHandle(TObject result) => Result = result;

        public TObject Result { get; }
        public bool IsDone => true;

        object IEnumerator.Current => Result;

        public TObject WaitForCompletion() => Result;

        bool IEnumerator.MoveNext() => !IsDone;

        void IEnumerator.Reset() { }
    }
}
