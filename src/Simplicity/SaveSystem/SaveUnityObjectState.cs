/*
 * Base for components that save one bool per tracked Unity object, keyed by ES3 reference id.
 * _refIdTargets maps object to id for saving, and GetStates emits an id/state pair for each target
 * that has an id. _idRefTargets is the inverse map. It is built on Awake or on the first
 * LoadState, and LoadState uses it to find each saved id's object and apply the subclass's
 * SetState.
 */
using System;
using System.Collections.Generic;
using ES3Internal;
using UnityEngine;
using Unity.Mathematics;

namespace Simplicity.SaveSystem
{
	public abstract class SaveUnityObjectState<T> : MonoBehaviour where T : UnityEngine.Object
	{
		// ===== FIELDS ===== //

		[SerializeField] internal List<T> _targets = new List<T>();
		[SerializeField] internal ES3RefIdDictionary _refIdTargets = new ES3RefIdDictionary();
		internal ES3IdRefDictionary _idRefTargets;


		// ===== METHODS ===== //

		internal abstract bool GetState(T target);
		internal abstract void SetState(T target, bool state);

		// ===== UNITY MESSAGES ===== //

		private void Awake()
        {
            SetupReferences();
        }

		// ===== LOCAL METHODS ===== //

        private void SetupReferences()
		{
			// The inverse map is built only once; later calls return here.
			if (!ReferenceEquals(_idRefTargets, null))
			{
				return;
			}
			
			_idRefTargets = new ES3IdRefDictionary();
			foreach (var refIdTarget in _refIdTargets)
			{
				_idRefTargets.Add(refIdTarget.Value, refIdTarget.Key);
			}
		}

		// ===== ES3 COMPATIBILITY METHODS ===== //

		public SerializableRefStateDictionary GetStates()
		{
			var data = new SerializableRefStateDictionary();

			foreach (var target in _targets)
            {
                // Targets with no id in _refIdTargets are left out of the saved data.
                if (_refIdTargets.TryGetValue(target, out var id))
                {
                    data.Add(id, GetState(target));
                }
            }
			return data;
		}

		public void LoadState(SerializableRefStateDictionary data)
		{
			// Makes sure the inverse map exists even if Awake has not run yet.
			SetupReferences();
			
			foreach (var refId in data)
			{
				// Saved ids with no matching object, or whose object is not a T, are skipped.
				if (!_idRefTargets.TryGetValue(refId.Key, out var targetObj))
				{
					continue;
				}
				
				if (targetObj is T target)
				{
					SetState(target, refId.Value);
				}
			}
		}
	}
}
