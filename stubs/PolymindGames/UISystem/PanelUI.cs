// Stand-in for PolymindGames' PanelUI (framework): a UI panel that is shown or hidden (visibility is plain state).
using UnityEngine;

namespace PolymindGames.UISystem
{
    public class PanelUI : MonoBehaviour
    {
        public bool IsVisible { get; private set; }

        public void Show(bool show = true)
        {
            if (show == IsVisible)
                return;

            if (show)
                ShowPanel();
            else
                HidePanel();
        }

        public virtual void Refresh() { }

        protected virtual void ShowPanel() => IsVisible = true;

        protected virtual void HidePanel() => IsVisible = false;

        protected virtual void Start() { }
    }

    // The game also names Show's argument isVisible (SignUI); the instance method does not match that name.
    public static class PanelUIExtensions
    {
        public static void Show(this PanelUI panel, bool isVisible) => panel.Show(show: isVisible);
    }
}
