/*
 * Shows one storage slot's icon and passes its clicks and hover changes, by slot id, to the owning
 * StoragePanelUI. The argument overload of SetupCell fills the slot, while the empty overload
 * clears it and marks it with id -1.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Dalmelix.UI
{
	public class StorageCellUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField] private MELRALIX.UI.ExtendedButton _button;

		[Header("References")]
		private int _id = -1;
		public Image IconImage;
		public Image BackgroundImage;
		public Image BorderImage;

		public Color InactiveColor;
		public Color ActiveColor;

		private StoragePanelUI _panel;


		private void Awake() 
		{
			if (_button)
			{
				// The lambda reads _id and _panel at click time, so later SetupCell calls still
				// apply. An emptied cell keeps its panel and reports -1.
				_button.onClick.AddListener(() => { _panel?.OnCellSelected(_id); });
			}
		}

		public void SetupCell(StoragePanelUI panel, int id, Sprite sprite)
		{
			_panel = panel;
			_id = id;

			IconImage.enabled = true;
			IconImage.sprite = sprite;

			BackgroundImage.enabled = true;

			ToggleBorder(false);
		}

		public void SetupCell()
		{
			_id = -1;

			IconImage.enabled = false;
			IconImage.sprite = null;
			
			BackgroundImage.enabled = false;

			ToggleBorder(false);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// Empty or unbound cells get no hover highlight or hover notice.
			if (_id < 0 || _panel == null) return;

			_panel?.OnCellHovered(_id);
			ToggleBorder(true);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			_panel?.OffCellHovered(_id);
			ToggleBorder(false);
		}

		private void ToggleBorder(bool isActive)
		{
			BorderImage.color = isActive ? ActiveColor : InactiveColor;
			// A hovered border is scaled up by 5 percent.
			BorderImage.transform.localScale = isActive ? Vector3.one * 1.05f : Vector3.one;
		}
	}
}
