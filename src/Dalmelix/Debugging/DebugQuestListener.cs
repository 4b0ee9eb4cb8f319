/*
 * Keeps its child objects hidden from Awake until TryEnable is given the same Quest asset as the
 * serialized one; it then activates every child and raises OnEnable, and any other quest changes
 * nothing.
 */
using Dalmelix.Quests;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Debugging
{
    public class DebugQuestListener : MonoBehaviour
    {
        [SerializeField] private Quest _quest;
        public UnityEvent OnEnable;

        private void Awake()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
        }

        public void TryEnable(Quest quest)
        {
            if (quest == _quest)
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    transform.GetChild(i).gameObject.SetActive(true);
                }

                OnEnable.Invoke();
            }
        }
    }
}
