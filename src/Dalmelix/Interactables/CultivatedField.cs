/*
 * Reports how much of a painted mask is covered by summing pixel counts from paint channel
 * counters. Counter updates are forwarded as Updated, and after loading finishes every counter's
 * mask reader is marked dirty. CultivatedField is the concrete component placed in scenes.
 */
using Dalmelix.Managers;
using Dalmelix.Vehicles;
using PaintCore;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
	public abstract class CoverablePaintableBehaviour : MonoBehaviour
	{
		[SerializeField]
		private CwChannelCounter[] _counters;
		[SerializeField]
		private CwChannel _coverChannel = CwChannel.Alpha;

		public event UnityAction Updated;

		private void OnEnable()
		{
			foreach (CwChannelCounter counter in _counters)
			{
				counter.OnUpdated += OnCounterUpdated;
			}

			GameplayManager.LoadingFinished += OnLoadingFinished;
		}

		private void OnDisable()
		{
			foreach (CwChannelCounter counter in _counters)
			{
				counter.OnUpdated -= OnCounterUpdated;
			}

			GameplayManager.LoadingFinished -= OnLoadingFinished;
		}

		public float GetCoverProgress()
		{
			// Totals all counters before dividing: totals 1000 and 3000 with 250 and 750 covered
			// give 1000/4000 = 0.25. With no counters or a zero total, the float division yields
			// NaN.
			SumCounter<int> maksTotal = new();
			SumCounter<int> maskCovered = new();
			foreach (var counter in _counters)
			{
				maksTotal.Add(counter.Total);
				maskCovered.Add(counter.Get(_coverChannel));
			}

			return (float)maskCovered.Sum / (float)maksTotal.Sum;
		}

		private void OnCounterUpdated()
		{
			Updated?.Invoke();
		}

		private void OnLoadingFinished()
		{
			// Marking readers dirty after loading makes the counters recount from the restored
			// masks.
			foreach (CwChannelCounter counter in _counters)
			{
				counter.MarkMaskReaderAsDirty();
			}
		}
	}

	public class CultivatedField : CoverablePaintableBehaviour
	{
	}
}
