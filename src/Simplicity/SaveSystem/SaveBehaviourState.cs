/*
 * Exposes one Behaviour's enabled flag as a bool; with no Behaviour assigned, State reads false
 * and setting it does nothing.
 */
using ES3Internal;
using UnityEngine;
using Unity.Mathematics;

namespace Simplicity.SaveSystem
{
	public class SaveBehaviourState : MonoBehaviour
	{
		[SerializeField] private Behaviour _behaviour = null;


		public bool State
		{
			get => _behaviour && _behaviour.enabled;
			set { if (_behaviour) { _behaviour.enabled = value; } }
		}
	}
}
