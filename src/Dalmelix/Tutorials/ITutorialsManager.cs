/*
 * Tutorial manager: it spawns tutorials and condition behaviours, takes fulfilled conditions and
 * key presses, and raises events for tutorial completion and key presses.
 */
using PolymindGames;
using UnityEngine.Events;

namespace Dalmelix.Tutorials
{
    public interface ITutorialsManager : Dalmelix.Managers.IGameplayManager
    {
        event UnityAction<TutorialData> OnTutorialCompleted;
        event UnityAction OnTutorialKeyPressed;
        void SpawnTutorial(TutorialData tutorial);
        /// <summary>
        /// T is limited to ITutorialConditionBehaviour types, and the condition is passed in with
        /// it.
        /// </summary>
        void SpawnConditionBehaviour<T>(ITutorialCondition condition) where T : ITutorialConditionBehaviour;
        void OnConditionFulfilled(ITutorialCondition m_Condition);
        void SetTutorialKeyPress();
    }
}
