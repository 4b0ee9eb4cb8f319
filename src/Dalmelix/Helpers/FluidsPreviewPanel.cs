/*
 * Shows a panel with the fluid stats of a held fluid container and, during a pour, of the target
 * container. It hooks the player's holding module on attachment. Grabbing a FluidContainerTool
 * subscribes to its amount and pouring events and shows the panel; dropping unsubscribes and hides
 * it. BuildMessage builds both texts from an IFluidContainer.
 */
using System.Text;
using Dalmelix.Fluids;
using Dalmelix.Interactables;
using Dalmelix.Player;
using Dalmelix.Stations;
using PolymindGames;
using PolymindGames.UISystem;
using TMPro;
using UnityEngine;

namespace Dalmelix.Helpers
{
	public class FluidsPreviewPanel : PlayerUIBehaviour
	{
		private IHoldingModule m_HoldingModule;
		private FluidContainerTool m_FluidContainer;

		[SerializeField] private PanelUI m_Panel;
		[SerializeField] private TMP_Text m_FluidMessage;
		[SerializeField] private TMP_Text m_PouringMessage;

		protected override void OnAttachment()
		{
			m_HoldingModule = Player.GetModule<IHoldingModule>();
			m_HoldingModule.OnGrab += OnHoldableGrabbed;
			m_HoldingModule.OnDrop += OnHoldableDropped;
		}

		protected override void OnDetachment()
		{
			m_HoldingModule.OnGrab -= OnHoldableGrabbed;
			m_HoldingModule.OnDrop -= OnHoldableDropped;
		}

		private void OnHoldableGrabbed(IHoldable holdable)
		{
			// Grabbing any other holdable sets the field to null and leaves the panel as it was.
			m_FluidContainer = holdable as FluidContainerTool;
			if (m_FluidContainer != null)
			{
				m_FluidContainer.Container.OnAmountChanged += UpdateMessage;
				m_FluidContainer.OnPouringToContainer += OnPouringTo;
				m_Panel.Show(true);
				// The pouring text is cleared on each grab so stats from an earlier pour don't
				// carry over.
				m_PouringMessage.text = string.Empty;
				UpdateMessage();
			}
		}

		private void UpdateMessage()
		{
			m_FluidMessage.text = BuildMessage(m_FluidContainer.Container);
		}

		private void OnHoldableDropped()
		{
			// Unsubscribes before the reference is cleared; the panel is hidden on every drop.
			if (m_FluidContainer != null)
			{
				m_FluidContainer.Container.OnAmountChanged -= UpdateMessage;
				m_FluidContainer.OnPouringToContainer -= OnPouringTo;
			}

			m_FluidContainer = null;
			m_Panel.Show(false);
		}

		private void OnPouringTo(IPourInContainer container, Fluid fluid)
		{
			// A mixing station reports the stats of its own FluidContainer. Other targets are
			// looked up on their transform, and a target with no IFluidContainer gives an empty
			// text.
			if (container is FluidsMixingStation)
			{
				m_PouringMessage.text = BuildMessage((container as FluidsMixingStation).FluidContainer.Container);
				return;
			}

			m_PouringMessage.text = BuildMessage(container.transform.GetComponent<IFluidContainer>());
		}

		private string BuildMessage(IFluidContainer container)
		{
			if (container == null)
				return string.Empty;

			var fluid = container.Fluid;
			var stringBuilder = new StringBuilder();
			stringBuilder.AppendLine(
				$"Zawiera płyn w ilości: {Mathf.RoundToInt(container.Amount)}/{Mathf.RoundToInt(container.Capacity)}");
			stringBuilder.AppendLine($"Wodnistosc: {fluid.Property.Wateriness}");
			stringBuilder.AppendLine($"Oleistosc: {fluid.Property.Oiliness}");
			stringBuilder.AppendLine($"Benzyna: {fluid.Property.Gasoline}");
			stringBuilder.AppendLine($"Czystosc: {fluid.Property.Impurity}");
			stringBuilder.AppendLine($"Jakosc: {fluid.Property.Quality}");
			return stringBuilder.ToString();
		}
	}
}
