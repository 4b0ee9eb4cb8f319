/*
 * Abstract component base for anything that displays a progress value.
 */
using UnityEngine;

namespace Dalmelix.Indicators
{
    public abstract class IProgressIndicator : MonoBehaviour
    {
        public abstract void SetProgress(float progress);
    }
}
