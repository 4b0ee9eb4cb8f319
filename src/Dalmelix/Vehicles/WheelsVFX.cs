/*
 * Drives the wheel particles of a vehicle: Start clones _wheelParticle once per wheel collider
 * under this transform, and possession changes start or stop the clones. While the vehicle is
 * possessed, UpdateParticles runs in the late update and moves each clone to its wheel.
 * _updateRegistered keeps that callback registered at most once and lets OnDestroy remove it.
 */
using System.Collections.Generic;
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Vehicles
{
	public class WheelsVFX : MonoBehaviour
	{
		[SerializeField]
		private GameObject _drivableVehicle;

		[SerializeField]
		private ParticleSystem _wheelParticle;

		private Dictionary<WheelCollider, ParticleSystem> _wheelParticles;

		private bool _updateRegistered;
		private IDriveableVehicle _vehicle;


		private void Awake()
		{
			_vehicle = _drivableVehicle.GetComponent<IDriveableVehicle>();
			_vehicle.PossessedChanged += OnPossessedChanged;
		}

		private void Start()
		{
			_wheelParticles = new();

			foreach (var wheel in _vehicle.WheelsColliders)
			{
				var instantiatedParticle = Instantiate(_wheelParticle, transform);
				// A wheel collider listed twice would make Add throw.
				_wheelParticles.Add(wheel, instantiatedParticle);
			}
		}

		private void OnPossessedChanged()
		{
			if (_vehicle.IsPossessed)
				OnEngineStart(0);
			else
				OnEngineStop();
		}
		
		private void OnDestroy()
		{
			if (_vehicle != null)
				_vehicle.PossessedChanged -= OnPossessedChanged;

			if (!_updateRegistered) return;
			
			_updateRegistered = false;
			UpdateManager.RemoveLateUpdate(UpdateParticles);
		}

		private void OnEngineStart(float delay)
		{
			foreach (var particle in _wheelParticles)
				particle.Value.Play();

			if (_updateRegistered) return;
			
			_updateRegistered = true;
			UpdateManager.AddLateUpdate(UpdateParticles);
		}

		private void OnEngineStop()
		{
			foreach (var particle in _wheelParticles)
				particle.Value.Stop();
			
			if (!_updateRegistered) return;
			
			_updateRegistered = false;
			UpdateManager.RemoveLateUpdate(UpdateParticles);
		}

		private void UpdateParticles()
		{
			foreach (var particle in _wheelParticles)
			{
				particle.Value.transform.position = particle.Key.transform.position +
				                                    Vector3.down * (particle.Key.radius * 0.5f);
			}
		}

		private string IsReferenceValid()
		{
			if (_drivableVehicle == null || !_drivableVehicle.TryGetComponent<IDriveableVehicle>(out _))
				return "INVALID REFERENCE FIX ASAP";

			return "REFERENCE IS FINE!";
		}
	}
}
