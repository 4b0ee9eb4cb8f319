/*
 * Registers this component as a cursor unlocker with `CursorLocker` and removes that registration
 * again.
 */
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Utility
{
    public class CursorToggle : MonoBehaviour
    {
        public void ShowCursor()
        {
            CursorLocker.AddCursorUnlocker(this);
        }

        public void HideCursor()
        {
            CursorLocker.RemoveCursorUnlocker(this);
        }
    }
}
