using UnityEngine.UI;

namespace MELRALIX.UI
{
    /// <summary>
    /// Button that also reports when it becomes the selected panel button; subclasses react in
    /// OnPanelSelected and may hook the selectable lifecycle.
    /// </summary>
    public class ExtendedButton : Button
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public override void Select()
        {
            base.Select();
            OnPanelSelected();
        }

        public virtual void OnPanelSelected()
        {
        }
    }
}
