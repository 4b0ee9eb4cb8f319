/*
 * Panel that accepts a LayoutGroupUI as its group parent.
 */
using UnityEngine;

namespace Dalmelix.UI
{
    public interface IGroupPanel
    {
        void SetGroupParent(LayoutGroupUI layoutGroup);
    }
}
