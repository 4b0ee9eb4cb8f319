/*
 * Shows a hover panel for a vehicle the player can take control of. It shows the title, then
 * either the available interactions when the vehicle is ready to drive or a localized warning
 * explaining why it is not. Cars are titled by their identifier name and other vehicles by the
 * interactable's own title. The warning depends on the vehicle type: a car's repair state is
 * checked before the car jack, with holding an item as the fallback, and a bicycle always gets the
 * holding-item message.
 */
using TMPro;
using UnityEngine;
using PolymindGames.UISystem;
using Dalmelix.Vehicles;
using Dalmelix.Player;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Dalmelix.UI.Interaction
{
    public class CarPossessionInfoDisplayUI : MonoBehaviour, IInteractableInfoDisplay
    {
        [field: SerializeField] public int Priority { get; private set; } = 10;

        [Space, SerializeField] private PanelUI m_Panel;
        [Space, SerializeField] private TMP_Text m_Title;

        [SerializeField] private GameObject m_WarningMessageRect;
        [SerializeField] private TMP_Text   m_WarningMessage;

        [SerializeField] private InteractionsInfoDisplayUI m_InteractonDisplay;

        [SerializeField] private LocalizedString _invalidCarStateMessage;
        [SerializeField] private LocalizedString _holdingItemMessage;
        [SerializeField] private LocalizedString _carJackMountedMessage;

        #region Info Display

        public bool IsValid(IHoverable hoverable) => hoverable is VehiclePossessionInteractable;
        
        public void ShowInfo(IHoverable hoverable)
        {
            m_Panel.Show(true);
        }

        public void UpdateInfo(IHoverable hoverable)
        {
            var target = hoverable as VehiclePossessionInteractable;

            if (target != null)
            {
                var title = target.DriveableVehicle is CarDrivingModule carDriveModule ? carDriveModule.Car.Identifier.CarName : target.Title;
                m_Title.text = title;

                // While the vehicle is not ready, the interactions display is switched off
                // entirely, so the player sees only the warning.
                if (target.IsReadyToDrive)
                {
                    m_WarningMessageRect.SetActive(false);
                    m_InteractonDisplay.gameObject.SetActive(true);
                    m_InteractonDisplay.Show(target.GetInteractions());
                }
                else
                {
                    m_WarningMessageRect.SetActive(true);
                    m_WarningMessage.text = target.DriveableVehicle is CarDrivingModule carForMessage ? this.GetCarMessage(carForMessage) :
                                                                                                        this.GetBikeMessage(target.DriveableVehicle as BicycleVehicle);
                    m_InteractonDisplay.gameObject.SetActive(false);
                    // Rebuilds the warning box immediately so its size fits the new message text.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(m_WarningMessageRect.transform as RectTransform);
                }
            }
        }

        private string GetCarMessage(CarDrivingModule car)
        {
            // Order matters here: an unrepaired car reports that state first, even if a car jack
            // is also mounted.
            if (!car.IsRepaired())
                return _invalidCarStateMessage.GetLocalizedString();
            else if (car.IsCarJackMounted())
                return _carJackMountedMessage.GetLocalizedString();
            else
                return _holdingItemMessage.GetLocalizedString();
        }

        private string GetBikeMessage(BicycleVehicle bike)
        {
            return   _holdingItemMessage.GetLocalizedString();
        }

        public void SetInteractionProgress(float interactProgress)
        {
        }

        #endregion

        #region Disposal

        public void HideInfo()
        {
            m_Panel.Show(false);
        }

        #endregion
    }
}
