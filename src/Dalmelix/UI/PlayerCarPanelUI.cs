/*
 * Shows the player's car and how messy it is, refreshing each time the panel opens.
 */
using Dalmelix.Managers;
using Dalmelix.Vehicles;
using PolymindGames.UISystem;
using UnityEngine;

namespace Dalmelix.UI
{
    public class PlayerCarPanelUI : PanelUI
    {
        [SerializeField]
        private CarIdentifier _playerCarIdentifier;

        [SerializeField]
        private JobCarUI _jobCarUI;

        [SerializeField]
        private MessDetailsInfoUI _messDetailsInfo;

        protected override void ShowPanel()
        {
            Refresh();
            base.ShowPanel();
        }

        public override void Refresh()
        {
            // Three lookups must succeed in order: the level manager, the car for the identifier,
            // then its mess module. If any of them fails, the panel keeps its previous contents.
            if (GameplayManager.TryGetManager(out ILevelManager levelManager)
                && levelManager.TryGetCar(_playerCarIdentifier, out Car car)
                && car.TryGetModule(out ICarMessModule messModule))
            {
                _jobCarUI.Setup(_playerCarIdentifier);
                _messDetailsInfo.Setup(messModule.CalculateMess());
            }
        }
    }
}
