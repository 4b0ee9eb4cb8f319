/*
 * Models a screw jack that sits in a slot on a car and raises or lowers it. While slotted, Use
 * moves m_Progress between 0 and m_MaxOpenProgress at m_MovingSpeed per second. Each change
 * rotates and moves the screw, sets the blend shape, passes Height to the car's ICarJackModule and
 * raises Moved with normalized values. Inserting the jack into a slot resolves the Car and its
 * module, and removing it forces the jack closed and drops both. The module's CanDisconnectJack
 * decides when a fully open jack may be lowered or taken away, and WarningMessage explains which
 * tire condition is holding it.
 */
using Dalmelix.Fluids;
using Dalmelix.Player;
using Dalmelix.UI.Interaction;
using Dalmelix.Vehicles;
using MELRALIX.Audio;
using PolymindGames;
using PolymindGames.InputSystem.Behaviours;
using PolymindGames.WieldableSystem;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

namespace Dalmelix.Interactables
{
	public class CarJackTool : WorkshopTool, IUsable, IBehaviour, IWarningMessageDisplayInfo
	{
		[Header("References")]
		[SerializeField]
		private SkinnedMeshRenderer m_JackRenderer;
		[SerializeField]
		private Transform m_Screw;
		public Transform m_ClosedHeight;
		public Transform m_OpenedHeight;
		[SerializeField]
		private Transform m_ClosePosition;
		[SerializeField]
		private Transform m_OpenPosition;
		[Header("Interaction")]
		[SerializeField]
		private InteractionData m_MoveUpInteraction;
		[SerializeField]
		private InteractionData m_MoveDownInteraction;
		[Header("Messages")]
		[SerializeField]
		private LocalizedString m_NotAllTiresInSlotsMessage;
		[SerializeField]
		private LocalizedString m_NotAllTiresMountedMessage;

		[Header("Helpers")]
		public float m_MaxOpenProgress = 0.5f;

		/// <summary>
		/// Maps m_Progress from 0..m_MaxOpenProgress onto 0..1; with a maximum of 0.5, a progress
		/// of 0.25 gives 0.5.
		/// </summary>
		public float NormalizedProgress => Mathf.InverseLerp(0f, m_MaxOpenProgress, m_Progress);
		/// <summary>
		/// Interpolates with raw m_Progress, not the normalized value, so with m_MaxOpenProgress
		/// 0.5 a fully open jack sits halfway between the closed and opened height markers.
		/// </summary>
		public float Height => Mathf.Lerp(m_ClosedHeight.localPosition.y, m_OpenedHeight.localPosition.y, m_Progress);

		[Header("Animations")]
		[SerializeField]
		private float m_MovingSpeed = 0.5f;
		[SerializeField]
		private Vector3 m_ScrewRotationAxis = Vector3.right;
		[SerializeField]
		private float m_ScrewRotation = 1080f;

		private Car m_Car;
		private float m_Progress;
		private ICarJackModule m_RepairingModule;

		public bool IsOpened => Mathf.Approximately(m_MaxOpenProgress, m_Progress);
		public bool IsClosed => Mathf.Approximately(0, m_Progress);
		public ActionBlockHandler UseBlocker { get; set; } = new();

		public string WarningMessage
		{
			get
			{
				if (m_RepairingModule == null)
				{
					return null;
				}
				if (!IsInSlot)
				{
					return null;
				}
				if (!IsOpened)
				{
					return null;
				}
				// A warning appears only on a slotted, fully open jack that the module won't
				// release; missing tires are reported before unmounted ones.
				if (IsOpened && !m_RepairingModule.CanDisconnectJack())
				{
					if (!m_RepairingModule.HasAllTires())
					{
						return m_NotAllTiresInSlotsMessage.GetLocalizedString();
					}
					else if (!m_RepairingModule.AreTiresMounted())
					{
						return m_NotAllTiresMountedMessage.GetLocalizedString();
					}
				}
				return null;
			}
		}

		GameObject IBehaviour.gameObject => base.gameObject;
		Transform IBehaviour.transform => base.transform;

		public event UnityAction<float, float> Moved;

		protected override void Awake()
		{
			base.Awake();
			m_Progress = 0f;
			UpdateView(m_Progress);
		}

		/// <summary>
		/// Out of a slot, only the base interaction is offered. In a slot, pickup is offered only
		/// when closed, raising until fully open, and lowering when not closed and the module
		/// allows disconnecting.
		/// </summary>
		public override IEnumerable<InteractionData> GetInteractions()
		{
			if (!IsInSlot)
			{
				yield return m_InteractionData;
			}
			else
			{
				if(IsClosed)
				{
					yield return m_InteractionData;
				}
				if(!IsOpened)
				{
					yield return m_MoveUpInteraction;
				}
				if (!IsClosed && m_RepairingModule.CanDisconnectJack())
				{
					yield return m_MoveDownInteraction;
				}
			}
		}

		protected override void OnInsertedInSlot(IHoldableSlot slot)
		{
			m_Car = slot.gameObject.GetComponentInParent<Car>();
			m_RepairingModule = m_Car.GetModule<ICarJackModule>();
			RequestHoverStateUpdate();
		}

		protected override void OnRemovedFromSlot(IHoldableSlot slot)
		{
			ForceClose();
			m_Car = null;
			m_RepairingModule = null;
		}

		public bool IsUsable => IsInSlot;
		public void Use(InteractionAction action)
		{
			if (!IsInSlot)
			{
				return;
			}
			var previousProgress = m_Progress;
			switch(action)
			{
				case InteractionAction.Primary:
					// Clamp01 followed by the clamp to the maximum keeps progress within
					// 0..m_MaxOpenProgress; if the value did not change because it is already at
					// the limit, nothing is updated or raised.
					m_Progress = Mathf.Clamp01(m_Progress + m_MovingSpeed * Time.deltaTime);
					m_Progress = Mathf.Clamp(m_Progress, 0, m_MaxOpenProgress);
					if (Mathf.Approximately(previousProgress, m_Progress))
					{
						return;
					}
					break;
				case InteractionAction.Secondary:
					// Lowering is refused only while fully open and the module won't release the
					// jack. In that case, as with any other action, the switch exits with progress
					// unchanged and the steps below still run.
					if (!IsOpened || m_RepairingModule.CanDisconnectJack())
					{
						m_Progress = Mathf.Clamp01(m_Progress - m_MovingSpeed * Time.deltaTime);
						m_Progress = Mathf.Clamp(m_Progress, 0, m_MaxOpenProgress);
						if (Mathf.Approximately(previousProgress, m_Progress))
						{
							return;
						}
					}
					break;
			}

			UpdateView(m_Progress);

			m_RepairingModule?.SetJackHeight(Height);

			// The offered interactions change only at the ends of travel, so hover state is
			// refreshed only when progress reaches or leaves 0 or the maximum.
			if(IsOpened || IsClosed || Mathf.Approximately(previousProgress, m_MaxOpenProgress) || Mathf.Approximately(previousProgress, 0))
			{
				RequestHoverStateUpdate();
			}

			SendProgressChanged(previousProgress, m_Progress);
		}

		private void SendProgressChanged(float previousProgress, float progress)
		{
			// Listeners of Moved receive 0..1 values, not raw progress.
			float previousNormalized = Mathf.InverseLerp(0f, m_MaxOpenProgress, previousProgress);
			float progressNormalized = Mathf.InverseLerp(0f, m_MaxOpenProgress, progress);
			Moved?.Invoke(previousNormalized, progressNormalized);
		}

		public override bool IsInteractionEnabled(ICharacter character)
		{
			if (m_RepairingModule != null)
			{
				// The jack can be picked up only when fully closed and, if it is on a car, only
				// when the module allows disconnecting.
				return IsClosed && base.IsInteractionEnabled(character) && m_RepairingModule.CanDisconnectJack();
			}
			return IsClosed && base.IsInteractionEnabled(character);
		}

		protected override void OnGrabbed(IHoldingModule holder)
		{
			RequestHoverStateUpdate();
		}

		public void UpdateView(float progress)
		{
			// Takes raw progress. With m_ScrewRotation 1080 and progress 0.5, the screw turns 540
			// degrees about the axis and blend shape 0 gets weight 50.
			m_Screw.localEulerAngles = m_ScrewRotationAxis * Mathf.Lerp(0f, m_ScrewRotation, progress);
			m_Screw.localPosition = Vector3.Lerp(m_ClosePosition.localPosition, m_OpenPosition.localPosition, progress);

			m_JackRenderer.SetBlendShapeWeight(0, 100f * progress);
		}

		/// <summary>
		/// Drops straight to closed without animating and notifies the module and Moved listeners,
		/// but does not request a hover update.
		/// </summary>
		public void ForceClose()
		{
			if (IsClosed)
				return;

			float previousProgress = m_Progress;
			m_Progress = 0f;
			UpdateView(m_Progress);
			m_RepairingModule?.SetJackHeight(Height);
			SendProgressChanged(previousProgress, m_Progress);
		}

		public void SetNormalizedProgress(float progress)
		{
			if (!IsInSlot)
				return;

			// Converts 0..1 back to raw progress, so 1 gives m_MaxOpenProgress. Moved is not
			// raised here.
			m_Progress = Mathf.Lerp(0f, m_MaxOpenProgress, progress);
			UpdateView(m_Progress);
			m_RepairingModule?.SetJackHeight(Height);
		}
	}
}
