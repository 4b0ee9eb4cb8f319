/*
 * Holds an amount of one digging material between 0 and _maxAmount, and lets a ShovelTool move one
 * unit at a time: an empty shovel fills from the pile, and a loaded shovel of the same material
 * throws its load back. A static list tracks the enabled piles through OnEnable and OnDisable.
 * PilesChanged is raised on enable, on disable and on every SetAmount, so listeners can re-read
 * Piles. The view is hidden at zero and scaled with the fill.
 */
using System.Collections.Generic;
using PolymindGames.InputSystem.Behaviours;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// A pile of one digging material: a shovel takes one unit from it or throws one back onto it.
    /// Every enabled pile is listed in Piles; PilesChanged fires when the list or an amount changes.
    /// </summary>
    public class DiggableMaterialPile : MonoBehaviour, IToolInteractable
    {
        /// <summary>
        /// Shared by all piles; a pile is listed only while its component is enabled.
        /// </summary>
        private static readonly List<DiggableMaterialPile> s_Piles = new();

        [SerializeField] private DiggingMaterialConfig _material;
        [SerializeField] private int _amount = 1;
        [SerializeField] private int _maxAmount = 10;
        [SerializeField] private bool _interactionEnabled = true;
        [SerializeField] private Transform _view;
        [SerializeField] protected IInteractableEffect m_Effect;

        public static IEnumerable<DiggableMaterialPile> Piles => s_Piles;
        public static event UnityAction PilesChanged;

        public DiggingMaterialConfig Material => _material;
        public bool WasUsed { get; set; }

        public bool InteractionEnabled
        {
            get => _interactionEnabled;
            set => _interactionEnabled = value;
        }

        private void OnEnable()
        {
            s_Piles.Add(this);
            UpdateView();
            PilesChanged?.Invoke();
        }

        private void OnDisable()
        {
            s_Piles.Remove(this);
            PilesChanged?.Invoke();
        }

        public int GetAmount() => _amount;

        public void SetAmount(int amount)
        {
            // Out-of-range values are clamped: SetAmount(12) with a max of 10 stores 10.
            // PilesChanged fires even when the amount did not change.
            _amount = Mathf.Clamp(amount, 0, _maxAmount);
            UpdateView();
            PilesChanged?.Invoke();
        }

        public bool CanBeUsed(WorkshopTool tool)
        {
            if (!_interactionEnabled || tool is not ShovelTool shovel)
                return false;

            // A loaded shovel can only return material of this pile's own config, and only while
            // the pile has room. An empty shovel needs at least one unit in the pile.
            return shovel.HasMaterial
                ? shovel.OnShovelMaterial.MaterialConfig == _material && _amount < _maxAmount
                : _amount > 0;
        }

        public bool Use(WorkshopTool tool, UseAction useAction)
        {
            // The second check only casts the tool, because CanBeUsed has already rejected
            // anything that is not a shovel.
            if (!CanBeUsed(tool) || tool is not ShovelTool shovel)
                return false;

            // Set before the transfer and never cleared in this class.
            WasUsed = true;

            // Mirrors CanBeUsed: a loaded shovel throws onto the pile, an empty one fills from it.
            if (shovel.HasMaterial)
            {
                shovel.Throw();
                SetAmount(_amount + 1);
            }
            else
            {
                shovel.Fill(_material);
                SetAmount(_amount - 1);
            }

            return true;
        }

        public void OnHoverEnter(WorkshopTool tool)
        {
            if (m_Effect != null)
                m_Effect.EnableEffect();
        }

        public void OnHoverExit(WorkshopTool tool)
        {
            if (m_Effect != null)
                m_Effect.DisableEffect();
        }

        private void UpdateView()
        {
            if (_view == null)
                return;

            _view.gameObject.SetActive(_amount > 0);
            // Scale rises linearly from 0.3 at zero to 1 at the max: 5 of 10 gives 0.65. Max(1,
            // ...) prevents a division by zero when _maxAmount is 0.
            _view.localScale = Vector3.one * Mathf.Lerp(0.3f, 1f, (float)_amount / Mathf.Max(1, _maxAmount));
        }
    }
}
