/*
 * Opens in the system browser the URL read from a localized string, so each locale can point to a
 * different address.
 */
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.UI
{
    public class URLOpenButtonUI : MonoBehaviour
    {
        [SerializeField] private LocalizedString _discordURL;

        public void Open()
        {
            Application.OpenURL(_discordURL.GetLocalizedString());
        }
    }
}
