/*
 * Shows the player's money as a localized string. If the gameplay manager is not yet initialized,
 * it waits for that event before setting up. Once set up, it subscribes to the currency manager's
 * MoneyChanged and to the string's own change event, and rewrites the text from either.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Localization;
using Dalmelix.Managers;

namespace Dalmelix.UI
{
    public class MoneyPanelUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text m_Text;
        [SerializeField] private LocalizedString m_MoneyString;

        private ICurrencyManager m_CurrencyManager;

        private void OnEnable()
        {
            if (GameplayManager.IsInitialized)
            {
                Setup();
                return;
            }

            // Deferred path: Setup unsubscribes itself when it runs, so it fires at most once per
            // subscription.
            GameplayManager.Initialized += Setup;
        }

        private void Setup()
        {
            GameplayManager.Initialized -= Setup;

            m_CurrencyManager = GameplayManager.GetManager<ICurrencyManager>();
            m_CurrencyManager.MoneyChanged += UpdateMoneyAmount;

            UpdateMoneyAmount(m_CurrencyManager.Money);
            m_MoneyString.StringChanged += OnMoneyStringChanged;
        }

        private void OnMoneyStringChanged(string value)
        {
            // Guards against a string change arriving after OnDisable has cleared the manager.
            if (m_CurrencyManager != null)
                UpdateMoneyAmount(m_CurrencyManager.Money);
        }

        private void OnDisable()
        {
            GameplayManager.Initialized -= Setup;
            if (m_CurrencyManager != null)
            {
                m_CurrencyManager.MoneyChanged -= UpdateMoneyAmount;
                m_MoneyString.StringChanged -= OnMoneyStringChanged;
                m_CurrencyManager = null;
            }
        }

        private void UpdateMoneyAmount(int amount)
        {
            // The amount is passed as a format argument to the localized string, so 250 fills its
            // placeholder.
            m_Text.text = m_MoneyString.GetLocalizedString(amount);
        }
    }
}
