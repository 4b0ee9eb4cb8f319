/*
 * Lets a character take control of the vehicle found on _vehicleRoot and, while the vehicle is
 * hovered, binds an input action that asks it to get unstuck. Start resolves the IDriveableVehicle
 * and subscribes to its possession changes, so IsReadyToDrive and everything that uses it depend
 * on Start having run. Possession turns this interaction off and drops the unstuck binding;
 * release turns the interaction back on. Every possession change also consumes the unstuck
 * cooldown.
 */
using System.Collections.Generic;
using Dalmelix.Interactables;
using Dalmelix.Player;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.WieldableSystem;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Dalmelix.Vehicles
{
	public class VehiclePossessionInteractable : ExtendedInteractable
	{
		public IDriveableVehicle DriveableVehicle { get; private set; }
		public bool IsReadyToDrive => DriveableVehicle.IsReadyToDrive();

		[SerializeField] private InteractionData _unstuckInteraction;
		[SerializeField] private GameObject _vehicleRoot;
		
		private readonly Cooldown _unstuckCooldown = new(1f);


		private void Start()
		{
			DriveableVehicle = _vehicleRoot.GetComponent<IDriveableVehicle>();
			DriveableVehicle.PossessedChanged += OnPossessedChanged;
		}

		/// <summary>
		/// Offers nothing until the vehicle is ready; the unstuck entry is listed only while its
		/// cooldown is ready.
		/// </summary>
		public override IEnumerable<InteractionData> GetInteractions()
		{
			if (!IsReadyToDrive)
				yield break;
			
			yield return m_InteractionData;

			if (!_unstuckCooldown.IsReady)
				yield break;
			
			yield return _unstuckInteraction;
		}

		private void OnDisable()
		{
			InputHelper.UnregisterPerfomed(_unstuckInteraction.InputAction, RequestCarUnstuck);
		}

		private void OnDestroy()
		{
			if (DriveableVehicle != null)
				DriveableVehicle.PossessedChanged -= OnPossessedChanged;
		}

		protected override void OnInteracted(ICharacter character)
		{
			// A character who is holding or grabbing something cannot take control of the vehicle.
			if (character.TryGetModule(out IHoldingModule holdingModule) && holdingModule.IsHolding)
				return;
			
			if (character.TryGetModule(out IGrabbingHandler grabbingHandler) && grabbingHandler.IsHolding)
				return;

			DriveableVehicle.RequestPossess(character);
		}

		protected override void HandleHoverStart(ICharacter character)
		{
			base.HandleHoverStart(character);
			
			SetUnstackAction(true);
		}

		protected override void HandleHoverEnd(ICharacter character)
		{
			base.HandleHoverEnd(character);
			
			SetUnstackAction(false);
		}

		private void RequestCarUnstuck(InputAction.CallbackContext context)
		{
			if (!_unstuckCooldown.IsReady)
				return;

			if (!IsReadyToDrive)
				return;

			// Unstuck is refused while someone is driving.
			if (DriveableVehicle is {IsPossessed: true})
				return;
			
			DriveableVehicle.Unstuck();
		}

		private void OnPossessedChanged()
		{
			InteractionEnabled = !DriveableVehicle.IsPossessed;

			if (DriveableVehicle.IsPossessed)
				SetUnstackAction(false);
			
			// After any possession change, both GetInteractions and RequestCarUnstuck hold off
			// unstuck until the cooldown is ready again.
			_unstuckCooldown.Consume();
		}

		private void SetUnstackAction(bool register)
		{
			if (register)
			{
				// Unregistering first keeps repeated hover starts from binding the handler twice.
				InputHelper.UnregisterPerfomed(_unstuckInteraction.InputAction, RequestCarUnstuck);
				InputHelper.RegisterPerformed(_unstuckInteraction.InputAction, RequestCarUnstuck);
			}
			else
				InputHelper.UnregisterPerfomed(_unstuckInteraction.InputAction, RequestCarUnstuck);
		}
	}
}
