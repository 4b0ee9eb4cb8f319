/*
 * A grabbable item that can also be collected into a ContainerTool the player is holding. It
 * offers grab and collect interactions for the local player. It outlines itself and raises hover
 * events while a suitable container hovers over it. A successful collection disables interaction,
 * plays a sound, destroys the object and raises Collected.
 */
using MELRALIX.Audio;
using MELRALIX.Core.DataTypes;
using MELRALIX.Core.Extensions;
using PolymindGames;
using PolymindGames.InputSystem.Behaviours;
using ScriptableObjectArchitecture;
using System.Collections;
using System.Collections.Generic;
using Dalmelix.UI.Interaction;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace Dalmelix.Interactables
{
	[RequireComponent(typeof(ItemIdentifier))]
	public class Collectable : Grabbable, IHoverable, IInteractionDisplayInfo, IContainerToolInteractable
	{
		[SerializeField]
		private ItemIdentifier _itemIdentifier;
		[SerializeField]
		private AudioReference _collectAudio;
		[SerializeField]
		private LocalizedString _title;
		[SerializeField]
		private Sprite _icon;

		[SerializeField]
		private InteractionData _grabInteraction;
		[SerializeField]
		private InteractionData _collectInteraction;

		[Space]
		public UnityEvent Collected;

		private bool _isHovered;

		public ItemIdentifier Identifier => _itemIdentifier;

		public bool IsHoverable => InteractionEnabled;
		/// <summary>
		/// An empty localized string yields an empty title without a lookup.
		/// </summary>
		public string Title => _title.IsEmpty ? string.Empty : _title.GetLocalizedString();

		public event UnityAction<ICharacter> HoverStarted;
		public event UnityAction<ICharacter> HoverEnded;
		public event UnityAction HoverableStateChanged;

		public string InteractTitle => Title;
		public Sprite InteractIcon => _icon;

		public override bool InteractionEnabled
		{
			get => base.InteractionEnabled;
			// Raises HoverableStateChanged on every assignment, so hover displays re-read
			// IsHoverable.
			set
			{
				base.InteractionEnabled = value;
				HoverableStateChanged?.Invoke();
			}
		}

		GameObject IHoverable.gameObject => base.gameObject;
		Transform IHoverable.transform => base.transform;

		GameObject IBehaviour.gameObject => base.gameObject;
		Transform IBehaviour.transform => base.transform;

		public IEnumerable<InteractionData> GetInteractions()
		{
			// The list is built fresh for the local player on each call. Grab is offered when both
			// this item and the player's grab handler allow it. Collect is offered only while the
			// player holds a ContainerTool that accepts this item and is not full.
			List<InteractionData> list = new List<InteractionData>();
			PolymindGames.Player player = PolymindGames.Player.LocalPlayer;
			IGrabbingHandler grabbing = player.GetModule<IGrabbingHandler>();
			Dalmelix.Player.IHoldingModule holding = player.GetModule<Dalmelix.Player.IHoldingModule>();

			if (CanBeGrabbed && grabbing.CanBeGrabbed(this))
			{
				list.Add(_grabInteraction);
			}

			if (holding.IsHolding)
			{
				if(holding.Holding is ContainerTool tool && tool.IsValid(this))
				{
					if (!tool.IsFull)
					{
						list.Add(_collectInteraction);
					}
				}
			}

			return list;
		}

		/// <summary>
		/// True only for a ContainerTool that has room and accepts this item.
		/// </summary>
		public virtual bool CanBeUsed(WorkshopTool tool)
		{
			if(tool is ContainerTool container)
			{
				if(!container.IsFull && container.IsValid(this))
				{
					return true;
				}
			}
			return false;
		}
		public bool Use(WorkshopTool tool, UseAction useAction)
		{
			if(useAction == UseAction.Primary && CanBeUsed(tool))
			{
				// Collect increments the container's count. OnCollected runs before the Collected
				// event; Unity defers Destroy until the end of the frame, so listeners still see
				// the object.
				if(tool is ContainerTool container && container.Collect(this))
				{
					OnCollected();
					Collected?.Invoke();
					return true;
				}
			}
			return false;
		}

		public void OnHoverEnter(WorkshopTool tool)
		{
			if(!InteractionEnabled)
			{
				return;
			}

			// _isHovered records that this tool turned the outline on, so OnHoverExit undoes only
			// what OnHoverEnter did.
			if (CanBeUsed(tool))
			{
				_isHovered = true;

				m_OutlineBehaviour.EnableEffect();

				HoverStarted?.Invoke(tool.Character);
			}
		}

		public void OnHoverExit(WorkshopTool tool)
		{
			// Exit still runs when interaction was disabled after hovering began, so the outline
			// and hover end are not left behind.
			if (!InteractionEnabled && !_isHovered)
			{
				return;
			}

			if (_isHovered)
			{
				_isHovered = false;

				m_OutlineBehaviour.DisableEffect();

				HoverEnded?.Invoke(tool.Character);
			}
		}

		protected override void OnHoverStarted(ICharacter character) => HoverStarted?.Invoke(character);
		protected override void OnHoverEnded(ICharacter character) => HoverEnded?.Invoke(character);
		protected virtual void OnCollected()
		{
			InteractionEnabled = false;
			_collectAudio?.Play(Transform.position, false, 1.0f);
			Destroy(gameObject);
		}
	}
}
