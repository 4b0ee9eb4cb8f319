/*
 * Lists a storage container's items as cells in a panel and lets the player take one out. A static
 * instance, set while the panel is attached, lets Show open it from anywhere. ShowInternal
 * rebuilds the cells, shows the panel and pushes cursor, input, escape and UI contexts, which
 * HidePanel pops again. Cells call back to fill the footer on hover and to retrieve an item on
 * selection.
 */
using Dalmelix.Gameplay.Storage;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.UISystem;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dalmelix.UI
{
    public class StoragePanelUI : PlayerUIBehaviour
    {
        /// <summary>
        /// Holds the most recently attached panel; attaching another panel replaces it.
        /// </summary>
        private static StoragePanelUI _instance;

        [SerializeField] private InputContextGroup m_InputContext;
        [SerializeField] private UIContextGroup m_MenuContext;
        [Space]
        [SerializeField] private PanelUI m_Panel;
        [Space]
        [SerializeField] private LayoutGroup m_MainLayoutGroup;

        [Header("References")]
        public StorageCellUI CellPrefab;
        public Transform CellsContainer;

        public TextMeshProUGUI Header;
        public TextMeshProUGUI Footer;

        [SerializeField]
        [Header("Colors")]
        private Color _itemTitleColor = Color.white;

        [SerializeField]
        private Color _itemDescriptionColor = Color.white;

        private StorageData _storageData;
        private StorageBehaviour _storageBehaviour;
        /// <summary>
        /// Index of the hovered cell, or -1 when none is hovered. It lets OffCellHovered ignore
        /// exit events from a cell that is no longer the hovered one.
        /// </summary>
        private int _currentIndex = -1;

        /// <summary>
        /// Does nothing when no panel is attached.
        /// </summary>
        public static void Show( StorageBehaviour storageBehaviour ) {
            if ( _instance == null )
                return;

            _instance.ShowInternal( storageBehaviour );
        }

        protected override void OnAttachment() {
            _instance = this;
        }

        /// <summary>
        /// Clears the instance only if it still points here, so detaching an older panel does not
        /// drop a newer one.
        /// </summary>
        protected override void OnDetachment() {
            if ( _instance == this )
                _instance = null;
        }

        public void ShowInternal( StorageBehaviour storageBehaviour ) {
            _storageData = storageBehaviour.Configuration;
            _storageBehaviour = storageBehaviour;

            // The cells are built before the panel becomes visible.
            SetupPanel();

            m_Panel.Show(true);

            // Each push from here on is undone in HidePanel, so the two methods must stay paired.
            CursorLocker.AddCursorUnlocker(this);
            InputManager.PushContext(m_InputContext);
            InputManager.PushEscapeCallback(OnExitPanel);

            PlayerUIManager.PushContext(m_MenuContext);
        }

        private void SetupPanel() {
            Header.text = _storageData.storageName.GetLocalizedString();
            Footer.text = "";

            // Resets the hover state, since the cells it referred to are about to be replaced.
            _currentIndex = -1;

            // Removes the previous storage's cells before new cells are added.
            foreach ( Transform children in CellsContainer )
                Destroy(children.gameObject);

            foreach (var cell in _storageBehaviour.StoredItems) {
                var spawned = Instantiate(CellPrefab, CellsContainer);

                // Free cells get the empty setup. Occupied cells receive this panel, the item id
                // and the sprite so they can call back.
                if ( cell.IsFree )
                    spawned.SetupCell();
                else
                    spawned.SetupCell( this, cell.Id, cell.ItemSprite );
            }

            // Forces the layout to rebuild now, so sizes are correct this frame instead of the
            // next.
            LayoutRebuilder.MarkLayoutForRebuild(m_MainLayoutGroup.transform as RectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_MainLayoutGroup.transform as RectTransform);
        }

        public void OnCellSelected( int index ) {
            // The panel closes whatever the outcome of the retrieval.
            _storageBehaviour.TryToRetrieveObject( index, null );
            HidePanel();
        }

        public void OnCellHovered( int index ) {
            var cell = _storageBehaviour.GetCell( index );

            // Colors are written as hex into TextMeshPro rich-text color tags.
            Footer.text = $"<color=#{_itemTitleColor.ToHexString()}>{cell.ItemName}</color>";

            _currentIndex = index;

            // The description line is added only when the description is not empty.
            if ( !string.IsNullOrEmpty( cell.ItemDescription ) )
                Footer.text += $"\n<color=#{ _itemDescriptionColor.ToHexString()}>{cell.ItemDescription}</color>";
        }

        public void OffCellHovered( int index ) {
            // Clears the footer only when the exiting cell is the one last hovered.
            if (_currentIndex == index) {
                Footer.text = "";
                _currentIndex = -1;
            }
        }

        private void OnExitPanel()
        {
            HidePanel();
        }

        /// <summary>
        /// Reverses ShowInternal: releases the cursor, pops both contexts and the escape callback,
        /// then hides the panel.
        /// </summary>
        private void HidePanel()
        {
            CursorLocker.RemoveCursorUnlocker(this);
            InputManager.PopContext(m_InputContext);

            PlayerUIManager.PopContext(m_MenuContext);

            InputManager.PopEscapeCallback(OnExitPanel);

            m_Panel.Show(false);
        }
    }
}
