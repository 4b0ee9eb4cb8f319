/*
 * Gathers the car's mess from registered computers: CalculateMess gives each computer a fresh list
 * to append to and wraps the result. While the module is enabled, a coroutine recomputes on each
 * interval and compares entry count and total with the last values. Registering or unregistering a
 * computer forces the next poll to report.
 */
using System.Collections;
using System.Collections.Generic;
using Dalmelix.Mess;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Vehicles
{
    /// <summary>
    /// Collects the mess of every registered computer into one MessData. Computers never notify,
    /// so the module re-checks the mess on an interval and raises OnMessUpdated when it changed.
    /// </summary>
    public class CarMessModule : CarModule, ICarMessModule
    {
        [SerializeField] private float _updateInterval = 1f;

        private readonly List<IMessComputer> _computers = new();
        private Coroutine _updateCoroutine;
        /// <summary>
        /// -1 is never a real count, so the first poll after start always raises the event.
        /// </summary>
        private int _lastCount = -1;
        private float _lastTotal = -1f;

        public event UnityAction OnMessUpdated;

        protected override void OnEnable()
        {
            base.OnEnable();
            _updateCoroutine = StartCoroutine(UpdateEnumerator());
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            this.TryStopCoroutine(ref _updateCoroutine);
        }

        public MessData CalculateMess()
        {
            var mess = new List<MessEntity>();

            foreach (var computer in _computers)
                computer.ComputeMess(mess);

            return new MessData(mess);
        }

        public void Register(IMessComputer messComputer)
        {
            if (messComputer == null || _computers.Contains(messComputer))
                return;

            _computers.Add(messComputer);
            NotifyUpdated();
        }

        public void Unregister(IMessComputer messComputer)
        {
            if (_computers.Remove(messComputer))
                NotifyUpdated();
        }

        private void NotifyUpdated()
        {
            // Forgetting the count makes the next poll raise the event again, even if nothing else
            // changed.
            _lastCount = -1;
            OnMessUpdated?.Invoke();
        }

        private IEnumerator UpdateEnumerator()
        {
            while (true)
            {
                yield return new WaitForSeconds(_updateInterval);

                var mess = CalculateMess();
                var total = mess.GetTotal();
                // For example, four entries totalling 2.5 on two polls in a row raise nothing,
                // while a fifth entry or a total of 2.6 raises the event.
                if (mess.Mess.Count == _lastCount && Mathf.Approximately(total, _lastTotal))
                    continue;

                _lastCount = mess.Mess.Count;
                _lastTotal = total;
                OnMessUpdated?.Invoke();
            }
        }
    }
}
