/*
 * Controls a slot's preview ghost from flags that the slot sets: occupied, preview requested,
 * hovered and quest item. Every setter ends in UpdateView, which shows the ghost only when the
 * slot is empty and either a preview was requested or the slot is a quest item. The material is
 * chosen with hover first, then quest, then the normal preview. DisablePreviewOnBlocking hides the
 * ghost for the blink duration and holds back updates until a timer reapplies the latest flags.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using BlackboardSystem;
using Dalmelix.Quests;
using PolymindGames.ProceduralMotion;

namespace Dalmelix.Vehicles
{
    public class CarPartSlotView : MonoBehaviour, IQuestItem
    {
        [SerializeField] private GameObject m_Preview;

        [Header("Animations")]
        [SerializeField]
        private BlackboardValue m_PartBlinkDuration = new BlackboardValue(AnyValue.ValueType.Float);

        [Header("Materials")]
        [SerializeField]
        private BlackboardValue m_PreviewMaterial = new BlackboardValue(AnyValue.ValueType.Material);
        [SerializeField]
        private BlackboardValue m_QuestPreviewMaterial = new BlackboardValue(AnyValue.ValueType.Material);
        [SerializeField]
        private BlackboardValue m_HoverMaterial = new BlackboardValue(AnyValue.ValueType.Material);

        /// <summary>
        /// Collected once in Awake, so renderers added under the preview later are not recolored.
        /// </summary>
        private readonly List<Renderer> m_PreviewRenderers = new List<Renderer>();

        private bool m_IsPreviewVisible = false;
        /// <summary>
        /// While set, UpdateView does nothing; only the DisablePreviewOnBlocking timer clears it.
        /// </summary>
        private bool m_IsViewReserved = false;
        private bool m_IsOccupied = false;
        private bool m_IsHovered = false;
        
        private bool m_IsQuest = false;

        private void Awake()
        {
            m_IsPreviewVisible = false;
            m_Preview.SetActive(false);
            
            var previewRenders = m_Preview.GetComponentsInChildren<Renderer>();
            foreach (var r in previewRenders)
            {
                m_PreviewRenderers.Add(r);
                r.sharedMaterial = m_PreviewMaterial.GetValue<Material>();
            }
        }

        public void MarkAsQuestItem(bool state)
        {
            m_IsQuest = state;
            UpdateView();
        }
        
        public void EnablePreview()
        {
            m_IsPreviewVisible = true;
            UpdateView();
        }
        
        public void DisablePreview()
        {
            m_IsPreviewVisible = false;
            UpdateView();
        }

        public void DisablePreviewOnBlocking()
        {
            // A second call during the blink is ignored and does not restart the timer.
            if (m_IsViewReserved) return;

            m_IsViewReserved = true;
            m_Preview.SetActive(false);
            
            float duration = m_PartBlinkDuration.GetValue<float>();
            UnityEngineExtensions.InvokeAction(this, duration, () =>
            {
                m_IsViewReserved = false;
                UpdateView();
            }, false);
        }

        public void SetHovered(bool isHovered)
        {
            m_IsHovered = isHovered;
            UpdateView();
        }

        public void SetOccupied(bool isOccupied)
        {
            m_IsOccupied = isOccupied;
            UpdateView();
        }

        private void UpdateView()
        {
            if (m_IsViewReserved) return;
            
            // Example: empty slot, quest set, preview off gives a visible ghost with the quest
            // material; hovering switches it to the hover material.
            var isPreviewVisible = !m_IsOccupied && (m_IsQuest || m_IsPreviewVisible);
            m_Preview.SetActive(isPreviewVisible);

            if (isPreviewVisible)
            {
                var mat = m_IsHovered ? m_HoverMaterial.GetValue<Material>() : 
                    (m_IsQuest ? m_QuestPreviewMaterial.GetValue<Material>() : m_PreviewMaterial.GetValue<Material>());
                foreach (var r in m_PreviewRenderers)
                    r.ReplaceSharedMaterials(mat);
            }
        }
    }
}
