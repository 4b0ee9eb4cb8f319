/*
 * Shows a fluid creating station on hover: its title, icon, the fluid in either its output or
 * input container, and at most one status message over a background. Once fluid has been created,
 * the output container is shown with the created-fluid message. Otherwise the input container is
 * shown, with a message for invalid ingredients or, failing that, for invalid proportions.
 */
using TMPro;
using UnityEngine;
using Dalmelix.Interactables;
using PolymindGames.UISystem;
using UnityEngine.UI;

namespace Dalmelix.UI.Interaction
{
    public class FluidCreatingStationInfoDisplayUI : MonoBehaviour, IInteractableInfoDisplay
    {
        [field: SerializeField] public int Priority { get; private set; }

        [Space, SerializeField] private PanelUI _mainPanel;
        [SerializeField] private FluidContainerUI _mainContainer;

        [SerializeField] private GameObject _messagesBackground;

        [SerializeField] private GameObject _invalidIngredientsMessage;
        [SerializeField] private GameObject _invalidProportionsMessage;
        [SerializeField] private GameObject _emptyFluidContainerMessage;
        
        [SerializeField] private InteractionsInfoDisplayUI _interactionDisplay;

        public bool IsValid(IHoverable hoverable) => hoverable is FluidCreatingStation;

        public void HideInfo()
        {
            _mainPanel.Show(false);
        }

        public void ShowInfo(IHoverable hoverable)
        {
            _mainPanel.Show(true);
        }

        public void UpdateInfo(IHoverable hoverable)
        {
            if (hoverable is FluidCreatingStation station)
            {
                // Checked in priority order so that only one message shows; a created fluid
                // outranks both error states.
                if (station.HasCreatedFluid)
                {
                    this.ShowMessage(_emptyFluidContainerMessage);
                }
                else if (station.HasInvalidIngredients)
                {
                    this.ShowMessage(_invalidIngredientsMessage);
                }
                else if (station.HasInvalidProportions)
                {
                    this.ShowMessage(_invalidProportionsMessage);
                }
                else
                {
                    this.ShowMessage(null);
                }

                var container = station.HasCreatedFluid ? station.OutputContainer : station.InputContainer;
                _mainContainer.Setup(station.Title, station.Icon, container);
                _interactionDisplay.Show(hoverable);
            }
        }

        public void SetInteractionProgress(float interactProgress)
        {
        }

        /// <summary>
        /// Passing null hides every message and the background image, and passing one of the three
        /// message objects shows just that one. Any other object hides all messages but still
        /// enables the background.
        /// </summary>
        public void ShowMessage(GameObject target)
        {
            _messagesBackground.GetComponent<Image>().enabled = target != null;
            _emptyFluidContainerMessage.SetActive(target == _emptyFluidContainerMessage);
            _invalidIngredientsMessage.SetActive(target == _invalidIngredientsMessage);
            _invalidProportionsMessage.SetActive(target == _invalidProportionsMessage);
        }
    }
}
