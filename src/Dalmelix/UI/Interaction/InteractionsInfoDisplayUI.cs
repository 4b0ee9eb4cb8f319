/*
 * Info panels for hovered objects that implement IInteractableInfoDisplay. Each panel accepts
 * certain hoverables by type in IsValid, shows or hides its PanelUI, and fills its title, icon and
 * extras in UpdateInfo. Each one then hands the hoverable, or null, to a shared
 * InteractionsInfoDisplayUI, which lists the input hints as pooled rows. Priority is serialized
 * per panel. SetInteractionProgress does nothing in any of them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PolymindGames;
using TMPro;
using PolymindGames.UISystem;
using UnityEngine.Localization;
using Dalmelix.Interactables;

namespace Dalmelix.UI.Interaction
{
    /// <summary>
    /// Panel for ContainerTool hoverables, showing the title, icon, count against capacity, and a
    /// fill bar.
    /// </summary>
    public class ItemsContainerInfoDisplayUI : MonoBehaviour, IInteractableInfoDisplay
    {
        [SerializeField, Space(10)]
        PanelUI m_Panel;

        [SerializeField]
        TMP_Text m_Title;
        
        [SerializeField]
        Image m_Icon;

        [SerializeField]
        TMP_Text m_AmountText;

        [SerializeField]
        Image m_AmountImage;

        [SerializeField]
        InteractionsInfoDisplayUI m_InteractonDisplay;

        /// <summary>
        /// The field attribute serializes the auto-property's backing field, so Priority is set in
        /// the inspector but is read-only to other code.
        /// </summary>
        [field: SerializeField]
        public int Priority { get; private set; }


        public void ShowInfo(IHoverable hoverable) 
        {   
            m_Panel.Show(true);
        }
        public void HideInfo()
        {
            m_Panel.Show(false);
        }
        public bool IsValid(IHoverable hoverable) => hoverable is ContainerTool;

        public void UpdateInfo(IHoverable hoverable) 
        {
            if (hoverable is ContainerTool tool)
            {
                m_Title.text = tool.Title;
                m_Icon.sprite = tool.Icon;
                m_AmountText.text = $"{tool.Count} / {tool.Capacity}";
                // The float casts avoid integer division. For example, a count of 3 and a capacity
                // of 12 give a fill of 0.25 instead of 0.
                m_AmountImage.fillAmount = (float)tool.Count / (float)tool.Capacity;
                
            }

            // Hints are shown even when the hoverable is not a ContainerTool.
            m_InteractonDisplay.Show(hoverable);
        }

        public void SetInteractionProgress(float interactProgress) {}
        
    }
    /// <summary>
    /// Storage panel. The title text, title colour, background visibility and whether hints appear
    /// all follow the storage's ActiveInteraction.
    /// </summary>
    public class StorageInfoDisplayUI : MonoBehaviour, IInteractableInfoDisplay
    {
        [SerializeField, Space(10)]
        PanelUI m_Panel;

        [SerializeField,Space(10)]
        LayoutGroup m_LayoutGroup;
        
        [SerializeField, Space(10)]
        RectTransform m_TitleBackground;

        [SerializeField, Space(10)]
        TMP_Text m_Title;

        [SerializeField]
        InteractionsInfoDisplayUI m_InteractonDisplay;

        [field: SerializeField]
        public int Priority { get; private set; }
        
        [Header("Strings")]
        public LocalizedString InsertText;
        public LocalizedString OpenText;
        public LocalizedString FullText;
        public LocalizedString CannotStoreText;
        public LocalizedString StorageUnavailableText;

        [Space]
        public Color RegularColor;
        public Color RedColor;

        Dalmelix.Gameplay.Storage.StorageBehaviour m_Storage ;

        public bool IsValid(IHoverable hoverable) => hoverable is Dalmelix.Gameplay.Storage.StorageBehaviour;

        public void ShowInfo(IHoverable hoverable) 
        {     
            
            m_Panel.Show(true);     
        }

        public void UpdateInfo(IHoverable hoverable) 
        {
            m_Storage = hoverable as Dalmelix.Gameplay.Storage.StorageBehaviour;

            // This stays true when the hoverable is not a storage or its state matches no case, so
            // the hints still receive the hoverable.
            bool canInteract = true;

            if (m_Storage != null)
            {
                switch (m_Storage.ActiveInteraction)
                {
                    // A full storage gets a red title and no hints.
                    case Dalmelix.Gameplay.Storage.InteractionType.Full:
                        canInteract = false;
                        m_Title.color = RedColor;
                        m_Title.text = FullText.GetLocalizedString();
                        m_TitleBackground.gameObject.SetActive(true);
                    break;
                    
                    // An empty storage leaves the title text from the previous update untouched,
                    // hides its background and suppresses hints.
                    case Dalmelix.Gameplay.Storage.InteractionType.Empty:
                        canInteract = false;
                        m_Title.color = RegularColor;
                        m_TitleBackground.gameObject.SetActive(false);
                    break;
                        
                    case Dalmelix.Gameplay.Storage.InteractionType.Open:
                        canInteract = true;
                        m_Title.color = RegularColor;
                        m_Title.text = OpenText.GetLocalizedString();
                        m_TitleBackground.gameObject.SetActive(true);
                    break;
                    
                    case Dalmelix.Gameplay.Storage.InteractionType.Blocked:
                        canInteract = false;
                        m_Title.color = RedColor;
                        m_Title.text = CannotStoreText.GetLocalizedString();
                        m_TitleBackground.gameObject.SetActive(true);
                    break;
                    
                    // Holdable and Grabable both use InsertText and allow interaction.
                    case Dalmelix.Gameplay.Storage.InteractionType.Holdable:
                        canInteract = true;
                        m_Title.color = RegularColor;
                        m_Title.text = InsertText.GetLocalizedString();
                        m_TitleBackground.gameObject.SetActive(true);
                    break;
                    
                    case Dalmelix.Gameplay.Storage.InteractionType.RoofOccupied:
                        canInteract = false;
                        m_Title.color = RedColor;
                        m_Title.text = StorageUnavailableText.GetLocalizedString();
                        m_TitleBackground.gameObject.SetActive(true);
                    break;
                    
                    case Dalmelix.Gameplay.Storage.InteractionType.Grabable:
                        canInteract = true;
                        m_Title.color = RegularColor;
                        m_Title.text = InsertText.GetLocalizedString();
                        m_TitleBackground.gameObject.SetActive(true);
                    break;
                    
                }
            }
            
            // The rebuild is forced at once so the layout fits the new title text in this same
            // frame.
            LayoutRebuilder.MarkLayoutForRebuild(m_LayoutGroup.transform as RectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_LayoutGroup.transform as RectTransform);

            // Passing null hides every hint row.
            m_InteractonDisplay.Show( canInteract ? hoverable : null);
        }

        public void SetInteractionProgress(float interactProgress) {}     

        public void HideInfo()
        {
            m_Panel.Show(false);
        }   
    }
    /// <summary>
    /// Tool panel. It accepts IToolInteractionDisplayInfo, reads the title and icon through
    /// IInteractionDisplayInfo, and adds a durability bar and a warning line when the tool supports
    /// them.
    /// </summary>
    public class ToolsInfoDisplayUI : MonoBehaviour, IInteractableInfoDisplay
    {
        [SerializeField, Space(10)]
        PanelUI m_Panel;

        [SerializeField, Space(10)]
        RectTransform m_MainLayout;

        [SerializeField, Space(10)]
        TMP_Text m_Title, m_WarrningMessage;
        
        [SerializeField]
        Image m_Icon;

        [SerializeField]
        GameObject m_DurabilityRect, m_WarrningRect;

        [SerializeField]
        Image m_Durability;

        [SerializeField]
        InteractionsInfoDisplayUI m_InteractonDisplay;

        [field: SerializeField]
        public int Priority { get; private set; }

        IInteractionDisplayInfo m_Tool;

        public bool IsValid(IHoverable hoverable) => hoverable is IToolInteractionDisplayInfo;

        public void ShowInfo(IHoverable hoverable) 
        {
            m_Panel.Show(true);
        }

        public void UpdateInfo(IHoverable hoverable) 
        {
            m_Tool = hoverable as IInteractionDisplayInfo;

            // If the hoverable is not an IInteractionDisplayInfo, the texts, icon, bar and warning
            // keep their previous values.
            if (m_Tool != null)
            {
                m_Title.text = m_Tool.InteractTitle;
                m_Icon.sprite = m_Tool.InteractIcon;

                if ( m_Tool is IDurableToolDisplayInfo tool )
                {
                    m_DurabilityRect.SetActive(true);
                    // The ratio is clamped to 0..1. For example, 30 of 120 gives 0.25, and any
                    // ratio above 1 shows a full bar.
                    m_Durability.fillAmount = Mathf.Clamp01(tool.Durability / tool.MaximalDurability);
                }
                else
                {
                    m_DurabilityRect.SetActive(false);
                }

                if (m_Tool is IWarningMessageDisplayInfo warning)
                {
                    var message = warning.WarningMessage;

                    m_WarrningMessage.text = message;

                    // The warning text is always assigned, but its rect is shown only for a
                    // non-empty message.
                    m_WarrningRect.SetActive(!string.IsNullOrEmpty(message));
                }
                else
                {
                    m_WarrningRect.SetActive(false);
                }
                
                    
                
            }
            // The layout is rebuilt at once so the toggled durability and warning rows take effect
            // in this frame.
            LayoutRebuilder.MarkLayoutForRebuild(m_MainLayout);
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_MainLayout);

            m_InteractonDisplay.Show(hoverable);
        }

        public void SetInteractionProgress(float interactProgress) {}

        public void HideInfo()
        {
            m_Panel.Show(false);
        }
        
    }
    /// <summary>
    /// Fallback panel that shows only the title and icon for any IInteractionDisplayInfo.
    /// </summary>
    public class UIGenericInteractableInfoDisplayUI : MonoBehaviour, IInteractableInfoDisplay
    {
        [SerializeField, Space(10)]
        PanelUI m_Panel;

        [SerializeField, Space(10)]
        TMP_Text m_Title;
        
        [SerializeField]
        Image m_Icon;

        [SerializeField]
        InteractionsInfoDisplayUI m_InteractonDisplay;

        [field: SerializeField]
        public int Priority { get; private set; }

        IInteractionDisplayInfo _interactable;

        public bool IsValid(IHoverable hoverable) => hoverable is IInteractionDisplayInfo;

        public void ShowInfo(IHoverable hoverable) 
        {
            m_Panel.Show(true);
        }

        public void UpdateInfo(IHoverable hoverable) 
        {
            _interactable = hoverable as IInteractionDisplayInfo;

            if (_interactable != null)
            {
                m_Title.text = _interactable.InteractTitle;
                m_Icon.sprite = _interactable.InteractIcon;
            }

            m_InteractonDisplay.Show(hoverable);
        }

        public void SetInteractionProgress(float interactProgress) {}

        public void HideInfo()
        {
            m_Panel.Show(false);
        }
        
    
    }

    /// <summary>
    /// Lists the interactions (input hints) that the hovered object offers; the other info panels
    /// hand it the hoverable or its interactions.
    /// </summary>
    public class InteractionsInfoDisplayUI : MonoBehaviour
    {
        /// <summary>
        /// Each hint row is a clone of this template, parented under this transform.
        /// </summary>
        [SerializeField]
        LocalizedControlUI m_RowTemplate;

        /// <summary>
        /// The pool only grows; rows are reused and hidden, never destroyed.
        /// </summary>
        private readonly List<LocalizedControlUI> m_Rows = new();

        /// <summary>
        /// A null hoverable gives a null sequence, which the overload treats as empty, so all rows
        /// are hidden.
        /// </summary>
        public void Show(IHoverable hoverable) => Show(hoverable?.GetInteractions());

        // One row per interaction, made from the template under this transform; rows left over
        // from a longer list are hidden.
        public void Show(IEnumerable<InteractionData> interactions)
        {
            int count = 0;
            foreach (InteractionData interaction in interactions ?? new InteractionData[0])
            {
                // A null entry is skipped without using up a row.
                if (interaction == null)
                    continue;

                // Example: with 3 pooled rows and 5 interactions, 2 rows are created. A later call
                // with 2 interactions reuses rows 0 and 1 and hides rows 2 to 4.
                if (count == m_Rows.Count)
                    m_Rows.Add(Instantiate(m_RowTemplate, transform));

                m_Rows[count].gameObject.SetActive(true);
                m_Rows[count++].Set(interaction.InputAction);
            }

            for (int i = count; i < m_Rows.Count; i++)
                m_Rows[i].gameObject.SetActive(false);
        }
    }
}
