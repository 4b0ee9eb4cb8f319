/*
 * Tutorial condition met when the tutorial key is pressed. Setup asks the tutorials manager to
 * register the key, which also shows the press-key prompt, then waits for the manager's
 * `OnTutorialKeyPressed` event.
 */
using System;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Tutorials
{
    [Serializable]
    public class KeyPressedCondition : ITutorialCondition
    {
        public void Setup(ITutorialsManager tutorialsManager)
        {
            tutorialsManager.SpawnConditionBehaviour<KeyPressedTutorialConditionBehaviour>(this);
        }
    }

    public class KeyPressedTutorialConditionBehaviour : ITutorialConditionBehaviour
    {
        public override void Setup(ITutorialCondition condition)
        {
            base.Setup(condition);
            // Registration is idempotent in the manager, and the manager releases the key when the
            // condition is fulfilled.
            m_TutorialsManager.SetTutorialKeyPress();
            m_TutorialsManager.OnTutorialKeyPressed += OnKeyPressed;
        }

        private void OnDisable()
        {
            // Relies on `Setup` having set `m_TutorialsManager`.
            m_TutorialsManager.OnTutorialKeyPressed -= OnKeyPressed;
        }

        private void OnKeyPressed()
        {
            OnConditionFulfilled();
        }
    }
}
