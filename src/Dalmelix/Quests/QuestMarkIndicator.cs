/*
 * Shows a world-space quest marker while the quests manager reports its `QuestMark` as active, and
 * hides it when the mark is deactivated. After the gameplay manager initializes, `Setup` caches
 * the first child as the visual root, the camera and a default target, then subscribes to mark
 * events and catches up if the mark is already active. While active, a late-update callback places
 * the marker on the line from the camera toward the target, clamped to 50 units and scaled with
 * distance, and the marker is also registered with `ScreenIndicatorsUI`. `m_IsActive` keeps
 * activation and teardown paired, so these registrations are added and removed once each.
 */
using System.Collections.Generic;
using Dalmelix.Managers;
using Dalmelix.UI;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using PolymindGames;
using UnityEngine.Events;

namespace Dalmelix.Quests
{
    /// <summary>
    /// Pairs a marker style with a view object. `SetupView` enables every view whose style matches
    /// and disables all others.
    /// </summary>
    [System.Serializable]
    public class QuestMarkStyleReference
    {
        public QuestMarkerStyle Style;
        public GameObject View;
    }
    
    public class QuestMarkIndicator : MonoBehaviour
    {
        [SerializeField]
        private QuestMark m_Identifier;
        
        [SerializeField]
        private QuestMarkerStyle m_Style;
        
        [SerializeField]
        private Transform m_Target;
        
        [SerializeField]
        private Vector3 m_Offset;
        
        [SerializeField]
        private List<QuestMarkStyleReference> m_StyleViews;

        [SerializeField]
        private Canvas m_Canvas;

        [SerializeField]
        private LookAtCamera m_LookAtCamera;

        [SerializeField]
        private DOTweenAnimation m_Animation;

        public float ShowDistance = 100f;
        public bool ShowAtDistance = false;
        private Transform m_Root;
        private IQuestsManager m_QuestsManager;
        private bool m_IsActive;
        private Camera m_Camera;
        private Vector3 m_DefaultScale;

        public event UnityAction Activated;
        public event UnityAction Disabled;

        /// <summary>
        /// Starts hidden until activation. The authored scale is recorded as the base that distance
        /// scaling multiplies.
        /// </summary>
        private void Awake()
        {
            m_Canvas.enabled = false;
            m_DefaultScale = transform.localScale;
            m_LookAtCamera.enabled = false;
        }
        
        private void OnEnable()
        {
            if (GameplayManager.IsInitialized)
            {
                Setup();
            }
            else
            {
                GameplayManager.Initialized += Setup;
            }
        }

        private void OnDisable()
        {
            // Unsubscribes in case the component is disabled before the gameplay manager finished
            // initializing.
            GameplayManager.Initialized -= Setup;

            if (m_QuestsManager != null)
            {
                m_QuestsManager.QuestMarkActivated -= TryActivateIndicator;
                m_QuestsManager.QuestMarkDeactivated -= TryDisableIndicator;
            }

            m_QuestsManager = null;
            // Disabling while active tears down the canvas, screen indicator and late-update
            // registration. While inactive, the `m_IsActive` guard makes this a no-op.
            TryDisableIndicator(m_Identifier);
        }

        public void SetTarget(Transform target)
        {
            m_Target = target;
        }

        private void Setup()
        {
            GameplayManager.Initialized -= Setup;
            GameplayManager.GetManager(out m_QuestsManager);
            
            // Expects the indicator to have at least one child; that first child is the visual
            // root toggled on activation.
            m_Root = transform.GetChild(0);

            if (m_Target == null)
            {
                // A target given through `SetTarget` before setup is kept; otherwise the parent is
                // followed. `SetTarget` can also be called later, and the next late update uses
                // the new target.
                m_Target = transform.parent;
            }
            
            m_Root.gameObject.SetActive(false);
            
            m_Camera = Camera.main;
            
            m_QuestsManager.QuestMarkActivated += TryActivateIndicator;
            m_QuestsManager.QuestMarkDeactivated += TryDisableIndicator;
            
            // Handles marks activated before this indicator subscribed. During loading the
            // catch-up is skipped.
            if (!GameplayManager.IsLoading && m_QuestsManager.IsMarkActive(m_Identifier))
            {
                TryActivateIndicator(m_Identifier);
            }
        }

        private void TryActivateIndicator(QuestMark identifier)
        {
            // Ignores repeat activations and other marks' events, so the screen indicator and the
            // late-update callback are never added twice.
            if (m_IsActive)
            {
                return;
            }
            
            if (m_Identifier != identifier)
            {
                return;
            }

            m_IsActive = true;

            m_Canvas.enabled = true;
            m_LookAtCamera.enabled = true;
            
            m_Root.gameObject.SetActive(true);
            m_Animation.DOPlay();
            
            SetupView();
            
            // The indicator's own transform is the key that `RemoveIndicator` later uses.
            ScreenIndicatorsUI.AddIndicator(transform, GetMarkerStyle());
            
            UpdateManager.AddLateUpdate(UpdateIndicator);
            
            Activated?.Invoke();
        }


        /// <summary>
        /// Auto resolves from the related quest: a MainStory quest gives MainQuest, any other quest
        /// type gives SideQuest, and no related quest also gives SideQuest. An explicit style is
        /// returned unchanged.
        /// </summary>
        private QuestMarkerStyle GetMarkerStyle()
        {
            if (m_Style == QuestMarkerStyle.Auto)
            {
                var quest = m_QuestsManager.FindRelatedQuest(m_Identifier);
                if (quest != null)
                {
                    return quest.IsStoryline ? QuestMarkerStyle.MainQuest : QuestMarkerStyle.SideQuest;
                }
                else
                {
                    return QuestMarkerStyle.SideQuest;
                }
            }
            
            return m_Style;
        }

        private void SetupView()
        {
            var viewStyle = GetMarkerStyle();
            foreach (var style in m_StyleViews)
            {
                // Views of the resolved style are activated and all other views deactivated, even
                // if an earlier activation resolved a different style.
                style.View.SetActive(style.Style == viewStyle);
            }
        }

        private void TryDisableIndicator(QuestMark identifier)
        {
            if (!m_IsActive)
            {
                return;
            }
            
            if (m_Identifier != identifier)
            {
                return;
            }

            m_IsActive = false;

            m_Canvas.enabled = false;
            m_LookAtCamera.enabled = false;
            
            m_Root.gameObject.SetActive(false);
            m_Animation.DOPause();

            ScreenIndicatorsUI.RemoveIndicator(transform);
            
            UpdateManager.RemoveLateUpdate(UpdateIndicator);
            
            Disabled?.Invoke();
        }

        private void UpdateIndicator()
        {
            // Distance is clamped to 50. For a target 200 units away the marker sits 50 units from
            // the camera; for a target 3 units away it sits at 3 units.
            var distanceToQuestObject = Mathf.Min(Vector3.Distance(m_Target.position, m_Camera.transform.position), 50);
            // The direction includes `m_Offset`, but the distance above is measured to the target
            // without the offset.
            transform.position = m_Camera.transform.position + (m_Target.position + m_Offset - m_Camera.transform.position).normalized * distanceToQuestObject;
            transform.rotation = Quaternion.identity;
            // The scale grows once the clamped distance exceeds 5. At 50 units it is 10 times the
            // default; at 3 units, max(1, 0.6) keeps it at 1.
            transform.localScale = m_DefaultScale * Mathf.Max(1, distanceToQuestObject / 5);

            // Uses the unclamped distance against `ShowDistance`, 100 by default. The screen
            // indicator is added or removed every frame to match, while the root and look-at
            // component stay enabled.
            if (ShowAtDistance)
            {
                var show = Vector3.Distance(m_Target.position, m_Camera.transform.position) <= ShowDistance;
                m_Canvas.enabled = show;

                if (!show)
                {
                    ScreenIndicatorsUI.RemoveIndicator(transform);
                }
                else
                {
                    ScreenIndicatorsUI.AddIndicator(transform, GetMarkerStyle());
                }
                
            }
            
        }
    }
}
