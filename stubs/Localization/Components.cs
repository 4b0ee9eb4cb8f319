// Stand-in for Unity's Localization components (Localization package): pass the localized string or asset to their update event.
using UnityEngine.Events;

namespace UnityEngine.Localization.Components
{
    public abstract class LocalizedMonoBehaviour : MonoBehaviour
    {
    }

    public class LocalizeStringEvent : LocalizedMonoBehaviour
    {
        [SerializeField] private LocalizedString m_StringReference = new LocalizedString();
        [SerializeField] private UnityEvent<string> m_UpdateString = new UnityEvent<string>();


        public LocalizedString StringReference
        {
            get => m_StringReference;
            set
            {
                if (isActiveAndEnabled) Unsubscribe();
                m_StringReference = value;
                if (isActiveAndEnabled) Subscribe();
            }
        }

        public void RefreshString() => m_StringReference?.RefreshString();

        protected virtual void OnEnable() => Subscribe();

        protected virtual void OnDisable() => Unsubscribe();

        protected virtual void UpdateString(string value) => m_UpdateString.Invoke(value);

        private void Subscribe()
        {
            if (m_StringReference != null) m_StringReference.StringChanged += UpdateString;
        }

        private void Unsubscribe()
        {
            if (m_StringReference != null) m_StringReference.StringChanged -= UpdateString;
        }
    }

    public class LocalizedAssetEvent<TObject, TReference, TEvent> : LocalizedMonoBehaviour
        where TObject : Object
        where TReference : LocalizedAsset<TObject>, new()
        where TEvent : UnityEvent<TObject>, new()
    {
        [SerializeField] private TReference m_LocalizedAsset = new TReference();
        [SerializeField] private TEvent m_UpdateAsset = new TEvent();

        protected virtual void OnEnable() => m_LocalizedAsset.AssetChanged += UpdateAsset;

        protected virtual void OnDisable() => m_LocalizedAsset.AssetChanged -= UpdateAsset;

        protected virtual void UpdateAsset(TObject localizedAsset) => m_UpdateAsset.Invoke(localizedAsset);
    }
}
