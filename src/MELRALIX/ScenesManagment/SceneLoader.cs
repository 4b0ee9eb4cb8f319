using System;
using System.Collections;
using Dalmelix.Setup;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MELRALIX.ScenesManagment
{
    /// <summary>
    /// Loads one scene at a time, reporting progress; the new scene is activated once loading
    /// is done and the optional hold condition lets it go.
    /// </summary>
    public class SceneLoader : MonoBehaviour
    {
        public bool IsLoading { get; private set; }
        public SceneReference Current { get; private set; }
        /// <summary>
        /// Whether the running load shows the loading screen and fades.
        /// </summary>
        public bool ShowsLoadingScreen { get; private set; }
        public bool Fades { get; private set; }

        /// <summary>
        /// Refused while another load runs. clearMemory unloads unused assets before loading.
        /// </summary>
        public void LoadScene(SceneReference scene, bool loadingScreen = true, bool fade = true, bool clearMemory = false,
            Action<float> onProgress = null, Action onLoaded = null, Func<bool> holdUntil = null)
        {
            if (scene == null || string.IsNullOrEmpty(scene.Name))
            {
                Debug.LogError("Scene to load is not set");
                return;
            }

            if (IsLoading)
            {
                Debug.LogWarning($"Scene {scene.Name} not loaded: another scene is loading");
                return;
            }

            StartCoroutine(Loading(scene, loadingScreen, fade, clearMemory, onProgress, onLoaded, holdUntil));
        }

        /// <summary>
        /// Loads without the loading screen and without fading.
        /// </summary>
        public void LoadSceneHidden(SceneReference scene)
        {
            LoadScene(scene, false, false);
        }

        private IEnumerator Loading(SceneReference scene, bool loadingScreen, bool fade, bool clearMemory,
            Action<float> onProgress, Action onLoaded, Func<bool> holdUntil)
        {
            IsLoading = true;
            ShowsLoadingScreen = loadingScreen;
            Fades = fade;

            if (clearMemory)
                Game.ClearMemory();

            AsyncOperation operation = SceneManager.LoadSceneAsync(scene.Name);

            if (operation == null)
            {
                IsLoading = false;
                yield break;
            }

            operation.allowSceneActivation = false;

            while (operation.progress < 0.9f && !operation.isDone)
            {
                onProgress?.Invoke(operation.progress / 0.9f);
                yield return null;
            }

            onProgress?.Invoke(1f);
            onLoaded?.Invoke();

            while (holdUntil != null && !holdUntil())
                yield return null;

            Current = scene;
            operation.allowSceneActivation = true;

            while (!operation.isDone)
                yield return null;

            IsLoading = false;
        }
    }
}
