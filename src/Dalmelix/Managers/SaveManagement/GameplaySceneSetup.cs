using System.Collections;
using MELRALIX;
using MELRALIX.Saving;
using UnityEngine;

namespace Dalmelix.Managers.SaveManagement
{
    /// <summary>
    /// Starts the gameplay scene it belongs to. Awake decides whether a saved game is loaded (a
    /// slot with data waits in the initialization data), so every object of the scene sees
    /// GameplayManager.IsLoading from its own Awake; Start sets the managers up and, for a loaded
    /// game, reads the slot and raises the load phases once the objects it made have started.
    /// Destroying it ends the scene.
    /// </summary>
    public class GameplaySceneSetup : MonoBehaviour
    {
        private SaveSlotData _slot;

        private void Awake()
        {
            _slot = Game.Instance.GameInitializationData.SaveData;
            Game.Instance.SaveManager.RegisterScene(gameObject);
            GameplayManager.BeginScene(_slot != null && _slot.HasData);
        }

        private IEnumerator Start()
        {
            return GameplayManager.Setup(() => Game.Instance.SaveManager.ReadSceneState(_slot));
        }

        private void OnDestroy()
        {
            GameplayManager.Clear();
        }
    }
}
