/*
 * Game mode that, when GameplayManager is not loading, runs its serialized setup actions in list
 * order on the frame after Start and then raises OnSetup.
 */
using System.Collections.Generic;
using Dalmelix.Gameplay.Actions;
using Dalmelix.Managers;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Gameplay
{
    public class MessGameMode : GameMode
    {
        public UnityEvent OnSetup;

        /// <summary>
        /// SerializeReference lets this one list hold different IGameplayAction implementations.
        /// </summary>
        [SerializeReference] private List<IGameplayAction> m_SetupActions = new List<IGameplayAction>();


        protected override void Start()
        {
            if (GameplayManager.IsLoading == false)
            {
                this.InvokeNextFrame(SetupActions);
            }
            
            base.Start();
        }

        private void SetupActions()
        {
            foreach (IGameplayAction setupAction in m_SetupActions)
            {
                setupAction.Invoke();
            }
            
            OnSetup?.Invoke();
        }
    }
}
