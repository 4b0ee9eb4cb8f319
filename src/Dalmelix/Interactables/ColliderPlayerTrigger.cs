/*
 * Raises player enter and exit events while a character hitbox stays in this trigger and,
 * optionally, looks toward a target. Each qualifying stay refreshes a timestamp. One coroutine
 * raises enter once and raises exit after no refresh for m_DisapearDelay seconds.
 */
using PolymindGames;
using System.Collections;
using UnityEngine;

namespace Dalmelix.Interactables
{
	public class ColliderPlayerTrigger : BasePlayerTrigger
	{
		[SerializeField]
		private bool m_UseLookAt = true;
		[SerializeField]
		private Transform m_LookAtTransform;
		[SerializeField]
		private float m_MinimalDot = 0.5f;
		[SerializeField]
		private float m_DisapearDelay = 0.25f;

		private float m_LastLookAtUpdate;
		private Coroutine m_LookAtEnumerator;

		private void OnTriggerStay(Collider other)
		{
			if(other.TryGetComponent(out CharacterHitbox hitbox) && IsLookingAt(hitbox.Owner.ViewTransform))
			{
				m_LastLookAtUpdate = Time.time;
				if (m_LookAtEnumerator == null)
				{
					m_LookAtEnumerator = StartCoroutine(LookingAtEnumerator());
				}
			}
		}

		private void OnDisable()
		{
			// Exit is raised on disable only if an enter is pending, so enter and exit stay
			// paired.
			if (m_LookAtEnumerator != null)
			{
				OnPlayerExit?.Invoke();
				this.TryStopCoroutine(ref m_LookAtEnumerator);
			}
		}

		private bool IsLookingAt(Transform transform)
		{
			if(!m_UseLookAt)
			{
				return true;
			}
			// Compares the dot product of the view's forward direction and the direction to the
			// target against m_MinimalDot; a larger threshold demands a more direct look.
			return Vector3.Dot(transform.transform.forward, transform.position.Direction(m_LookAtTransform.position)) >= m_MinimalDot;
		}

		private IEnumerator LookingAtEnumerator()
		{
			OnPlayerEnter?.Invoke();

			// The loop ends m_DisapearDelay seconds after the last qualifying stay, for example
			// 0.25 s.
			while (Time.time - m_LastLookAtUpdate < m_DisapearDelay)
			{
				yield return null;
			}

			OnPlayerExit?.Invoke();
			m_LookAtEnumerator = null;
		}
	}
}
