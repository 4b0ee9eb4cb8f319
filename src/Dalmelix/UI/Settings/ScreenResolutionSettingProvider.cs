/*
 * Offers the distinct screen sizes the display reports. Each pick writes width and height to the
 * screen settings, applies them with SetScreenResolution and raises ResolutionChanged, so the
 * change shows at once. Save then only stores the current size, while Revert writes the original
 * size and applies it again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.UI.Settings
{
    public class ScreenResolutionSettingProvider : GenericSettingProvider<ScreenResolutionSettingProvider.ScreenResolution>
    {
        /// <summary>
        /// Restores and re-applies the resolution present when the menu opened.
        /// </summary>
        public override void Revert()
        {
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Screen.Width = OriginalValue.Width;
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Screen.Height = OriginalValue.Height;
            MELRALIX.Game.Instance.Preferences.SetScreenResolution();
            MELRALIX.Game.Instance.Preferences.ResolutionChanged?.Invoke();
        }

        public override void Save()
        {
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Screen.Width = Value.Width;
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Screen.Height = Value.Height;
        }

        /// <summary>
        /// A width of 1920 and height of 1080 shows as 1920x1080.
        /// </summary>
        protected override string GetDisplayValue(ScreenResolution value) => $"{value.Width}x{value.Height}";

        /// <summary>
        /// Builds a new object on each call; Setup still finds it in the list because Equals
        /// compares width and height.
        /// </summary>
        protected override ScreenResolution GetValue() => new ScreenResolution(
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Screen.Width,
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Screen.Height);

        protected override List<ScreenResolution> GetValues()
        {
            var screenResolutions = new List<ScreenResolution>();

            // Screen.resolutions can list a size more than once, so only the first entry of each
            // width and height is kept, in the reported order.
            foreach (var resolution in Screen.resolutions)
            {
                if (!screenResolutions.Exists(x => x.Height == resolution.height && x.Width == resolution.width))
                    screenResolutions.Add(new ScreenResolution(resolution.width, resolution.height));
            }

            return screenResolutions;
        }

        protected override void OnValueChanged()
        {
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Screen.Width = Value.Width;
            MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Screen.Height = Value.Height;
            MELRALIX.Game.Instance.Preferences.SetScreenResolution();
            MELRALIX.Game.Instance.Preferences.ResolutionChanged?.Invoke();
        }

        /// <summary>
        /// Reference type compared by width and height in Equals, which Setup's IndexOf relies on.
        /// </summary>
        public class ScreenResolution
        {
            public int Width;
            public int Height;

            public ScreenResolution(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public override bool Equals(object obj) => obj is ScreenResolution other && other.Width == Width && other.Height == Height;
            public override int GetHashCode() => base.GetHashCode();
        }
    }
}
