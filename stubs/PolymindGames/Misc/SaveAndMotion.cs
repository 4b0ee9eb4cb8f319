// Stand-in for PolymindGames' saveable prefab marker and procedural motion modules (framework).
using System;
using UnityEngine;

namespace PolymindGames.SaveSystem
{
    public class SaveableObject : MonoBehaviour
    {
        [Serializable]
        public class Data
        {
        }
    }
}

namespace PolymindGames.ProceduralMotion
{
    // Ticked each frame while the behaviour is enabled; the target offset is plain state.
    public abstract class MotionModule : CharacterBehaviour
    {
        public Vector3 TargetPosition { get; private set; }

        public abstract void TickMotionLogic(float deltaTime);

        protected void SetTargetPosition(Vector3 position) => TargetPosition = position;

        private void Update()
        {
            if (IsBehaviourEnabled)
                TickMotionLogic(Time.deltaTime);
        }
    }
}
