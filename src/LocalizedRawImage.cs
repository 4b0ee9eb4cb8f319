/*
 * Shows a localized texture on a RawImage. The component subscribes to AssetChanged while enabled
 * and unsubscribes when disabled. Each delivered texture is assigned to the image.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class LocalizedRawImage : MonoBehaviour
{
    [SerializeField] private RawImage m_rawImage;
    [SerializeField] private LocalizedAsset<Texture> m_localizedTexture;

    private void OnEnable()
    {
        if (m_localizedTexture != null)
        {
            m_localizedTexture.AssetChanged += OnMaterialChanged;
        }
    }

    private void OnDisable()
    {
        if (m_localizedTexture != null)
        {
            m_localizedTexture.AssetChanged -= OnMaterialChanged;
        }
    }

    private void OnMaterialChanged(Texture newTexture)
    {
        ApplyTexture(newTexture);
    }

    private void ApplyTexture(Texture texture)
    {
        // A null texture or a missing RawImage leaves the current image as it is.
        if (m_rawImage != null && texture != null)
        {
            m_rawImage.texture = texture;
        }
    }

    private void OnValidate()
    {
        if (m_rawImage == null)
        {
            // Editor-time fallback to a RawImage on the same GameObject.
            m_rawImage = this.GetComponent<RawImage>();
        }
    }
}
