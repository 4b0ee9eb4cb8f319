// Stand-in for PolymindGames' small UI pieces (framework): selectable, blur, message display and the hover-info display interface.
using UnityEngine;

namespace PolymindGames.UISystem
{
    public class SelectableUI : MonoBehaviour
    {
    }

    public abstract class BlurUI : PlayerUIBehaviour
    {
        private static BlurUI s_Instance;
        private static int s_BlurRequests;

        public static void EnableBlur()
        {
            if (++s_BlurRequests == 1 && s_Instance != null)
                s_Instance.EnableBlurredBackground();
        }

        public static void DisableBlur()
        {
            if (s_BlurRequests == 0)
                return;

            if (--s_BlurRequests == 0 && s_Instance != null)
                s_Instance.DisableBlurredBackground();
        }

        public abstract void EnableBlurredBackground();

        public abstract void DisableBlurredBackground();

        protected virtual void Setup() { }

        protected override void OnAttachment()
        {
            s_Instance = this;
            Setup();
            if (s_BlurRequests > 0)
                EnableBlurredBackground();
        }

        protected override void OnDetachment()
        {
            if (s_Instance == this)
                s_Instance = null;
        }
    }

    public static class MessageDisplayerUI
    {
        public static void PushMessage(string message, Color color) => Debug.Log($"[Message] {message}");

        public static void PushMessage(string message, Sprite sprite, Color color) => Debug.Log($"[Message] {message}");
    }

    public interface IInteractableInfoDisplay
    {
        int Priority { get; }
        bool IsValid(IHoverable hoverable);
        void ShowInfo(IHoverable hoverable);
        void UpdateInfo(IHoverable hoverable);
        void HideInfo();
        void SetInteractionProgress(float progress);
    }
}
