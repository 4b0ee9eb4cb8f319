/*
 * Keeps a TextMeshPro text's font in step with a localized font asset. The component subscribes to
 * the asset's AssetChanged event while it is enabled and unsubscribes when it is disabled. Each
 * delivered font is written to the text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

public class LocalizedFont : MonoBehaviour
{
    [SerializeField] private TMP_Text _text;
    [SerializeField] private LocalizedAsset<TMP_FontAsset> _localizedFont;

    private void OnEnable()
    {
        if (_localizedFont != null)
        {
            _localizedFont.AssetChanged += OnFontAssetChanged;
        }
    }

    private void OnDisable()
    {
        if (_localizedFont != null)
        {
            _localizedFont.AssetChanged -= OnFontAssetChanged;
        }
    }

    /// <summary>
    /// While enabled, the handler moves to the new asset at once; otherwise it takes effect at the next enable.
    /// </summary>
    public void SetLocalizedFont(LocalizedAsset<TMP_FontAsset> fontAsset)
    {
        // Unsubscribing the old asset first stops it from changing the font after it has been
        // replaced.
        if (isActiveAndEnabled && _localizedFont != null)
        {
            _localizedFont.AssetChanged -= OnFontAssetChanged;
        }
        _localizedFont = fontAsset;
        if (isActiveAndEnabled && _localizedFont != null)
        {
            _localizedFont.AssetChanged += OnFontAssetChanged;
        }
    }

    private void OnFontAssetChanged(TMP_FontAsset fontAsset)
    {
        // A null font or a missing text component leaves the current font as it is.
        if (_text != null && fontAsset != null)
        {
            _text.font = fontAsset;
        }
    }

    private void OnValidate()
    {
        if (_text == null)
        {
            // Editor-time fallback that fills the reference from a TMP_Text on the same
            // GameObject.
            _text = GetComponent<TMP_Text>();
        }
    }
}
