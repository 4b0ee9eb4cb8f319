/*
 * Plays bike sounds tied to possession of the IDriveableVehicle on the same object. It plays an
 * enter sound when the bike becomes possessed and starts a looping riding sound whose pitch and
 * volume follow speed. Losing possession, or disabling this component, stops the loop and clears
 * the player. Disabling also unsubscribes from possession changes.
 */
using MELRALIX.Audio;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Vehicles
{
	public class BicycleAudio : MonoBehaviour
	{
        [SerializeField] private AudioReference _enterAudio;
        [SerializeField] private AudioReference _ridingAudio;
		[SerializeField] private Vector2 _pitchRange;
		[SerializeField] private Vector2 _velocityRange;

		private IDriveableVehicle _bike;
		private AudioPlayer _ridingAudioPlayer;

		private void Awake()
		{
			_bike = GetComponent<IDriveableVehicle>();
		}

		private void OnEnable()
		{
			_bike.PossessedChanged += OnPossessedChanged;
		}

		private void OnDisable()
		{
			_bike.PossessedChanged -= OnPossessedChanged;
			StopAllCoroutines();

			if (_ridingAudioPlayer != null)
				_ridingAudioPlayer.Stop();

			_ridingAudioPlayer = null;
		}

		private void OnPossessedChanged()
		{
			if (_bike.IsPossessed)
			{
                _enterAudio.Play(transform.position);
                StartCoroutine(RidingAudioEnumerator());
			}
			else
			{
				StopAllCoroutines();

				if (_ridingAudioPlayer != null)
					_ridingAudioPlayer.Stop();

				_ridingAudioPlayer = null;
			}
		}

		private IEnumerator RidingAudioEnumerator()
		{
			_ridingAudioPlayer = _ridingAudio.Play(transform, loop: true);
			_ridingAudioPlayer.SetPitch(_pitchRange.x);

			while (true)
			{
				// InverseLerp maps speed onto 0 to 1 across _velocityRange and clamps the result.
				// With a range of 0 to 10 and a speed of 5, the value is 0.5, which gives the
				// middle of the pitch range and half volume. While time is paused the value is
				// forced to 0, which mutes the loop.
				float lerpValue = Mathf.Approximately(Time.timeScale, 0f) ? 0f : Mathf.InverseLerp(_velocityRange.x, _velocityRange.y, _bike.Rigidbody.linearVelocity.magnitude);
				float pitch = Mathf.Lerp(_pitchRange.x, _pitchRange.y, lerpValue);

				_ridingAudioPlayer.SetPitch(pitch);
				_ridingAudioPlayer.SetVolume(lerpValue);

				yield return null;
			}
		}
	}
}
