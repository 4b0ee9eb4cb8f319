// Stand-in for Unity's localized references (Localization package): a table and entry resolved against the selected locale's tables.
using System;
using System.Globalization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference
    {
        [SerializeField] private string m_TableCollectionName;

        public string TableCollectionName => m_TableCollectionName ?? string.Empty;

        public static implicit operator TableReference(string tableCollectionName) => new TableReference { m_TableCollectionName = tableCollectionName };
    }

    [Serializable]
    public struct TableEntryReference
    {
        [SerializeField] private long m_KeyId;
        [SerializeField] private string m_Key;

        public string Key => m_Key;

        internal string Name => !string.IsNullOrEmpty(m_Key) ? m_Key : m_KeyId != 0 ? m_KeyId.ToString(CultureInfo.InvariantCulture) : string.Empty;

        public static implicit operator TableEntryReference(string key) => new TableEntryReference { m_Key = key };

        public static implicit operator TableEntryReference(long keyId) => new TableEntryReference { m_KeyId = keyId };
    }
}

namespace UnityEngine.Localization
{
    [Serializable]
    public abstract class LocalizedReference
    {
        [SerializeField] private TableReference m_TableReference;
        [SerializeField] private TableEntryReference m_TableEntryReference;

        public TableReference TableReference { get => m_TableReference; set => m_TableReference = value; }
        public TableEntryReference TableEntryReference { get => m_TableEntryReference; set => m_TableEntryReference = value; }

        public bool IsEmpty => string.IsNullOrEmpty(m_TableReference.TableCollectionName) || string.IsNullOrEmpty(m_TableEntryReference.Name);
    }

    [Serializable]
    public class LocalizedString : LocalizedReference
    {
        public delegate void ChangeHandler(string value);

        private ChangeHandler m_ChangeHandler;

        public LocalizedString() { }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            TableReference = tableReference;
            TableEntryReference = entryReference;
        }

        public event ChangeHandler StringChanged
        {
            add
            {
                if (m_ChangeHandler == null) LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
                m_ChangeHandler += value;
                // The new handler is called at once and synchronously on every add, with no
                // asynchronous table load first.
                value(GetLocalizedString());
            }
            remove
            {
                m_ChangeHandler -= value;
                if (m_ChangeHandler == null) LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
            }
        }

        public string GetLocalizedString(params object[] arguments)
        {
            string key = TableEntryReference.Name;
            // A missing table or entry returns the key name itself here, where the package returns
            // its missing-translation message.
            if (!LocalizationSettings.TryGetString(TableReference, key, out string value) || value == null) return key;
            if (arguments == null || arguments.Length == 0) return value;
            try
            {
                // Arguments go through plain string.Format with the invariant culture and no Smart
                // Format processing; a malformed pattern returns the raw text.
                return string.Format(CultureInfo.InvariantCulture, value, arguments);
            }
            catch (FormatException)
            {
                return value;
            }
        }

        public bool RefreshString()
        {
            if (m_ChangeHandler == null) return false;
            m_ChangeHandler(GetLocalizedString());
            return true;
        }

        private void OnLocaleChanged(Locale locale) => RefreshString();
    }

    [Serializable]
    public class LocalizedAsset<TObject> : LocalizedReference where TObject : Object
    {
        public delegate void ChangeHandler(TObject value);

        private ChangeHandler m_ChangeHandler;

        public event ChangeHandler AssetChanged
        {
            add
            {
                if (m_ChangeHandler == null) LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
                m_ChangeHandler += value;
                value(LoadAsset());
            }
            remove
            {
                m_ChangeHandler -= value;
                if (m_ChangeHandler == null) LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
            }
        }

        public TObject LoadAsset() => LocalizationSettings.LoadAsset<TObject>(TableReference, TableEntryReference.Name);

        private void OnLocaleChanged(Locale locale) => m_ChangeHandler?.Invoke(LoadAsset());
    }
}

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    public interface IVariable
    {
    }
}
