/*
 * Adds a procedural head sway, scaled by the drugs module's intoxication, to the character's
 * motion. Each tick advances a private clock and sets a sine/cosine offset as the target position;
 * when the head-bouncing preference is off or intoxication is zero, the clock resets and the
 * offset returns to zero. The drugs module is looked up on enable and read on every tick.
 */
using PolymindGames.ProceduralMotion;
using UnityEngine;

namespace Dalmelix.Player
{
    [DisallowMultipleComponent, AddComponentMenu("PolymindGames/Motion/Drugs Motion")]
    public sealed class DrugsMotionModule : MotionModule
    {
        public Vector2 _bouncingStrength = new Vector2(0.5f, 0.5f);
        public Vector2 _timeOffset = new Vector2(0f, 0.5f);

        private IDrugsModule _drugsModule;
        private float _drunkTime;

        private bool BouncingActive => MELRALIX.Game.Instance.Preferences.PlayerData.Settings.Gameplay.HeadBouncing;

        protected override void OnBehaviourEnabled()
        {
            base.OnBehaviourEnabled();
            Character.GetModule(out _drugsModule);
        }
        public override void TickMotionLogic(float deltaTime)
        {
            if (!BouncingActive || Mathf.Approximately(0, _drugsModule.Intoxication))
            {
                // Resetting the clock makes the next sway start from phase zero.
                _drunkTime = 0;
                SetTargetPosition(Vector3.zero);
                return;
            }
            
            _drunkTime += deltaTime;
            
            // The _timeOffset components act as frequencies. With the defaults, x stays 0 because
            // its frequency is 0, and y at full intoxication starts at 0.5 and swings between -0.5
            // and 0.5.
            Vector3 drunkOffset = new Vector3(
                _bouncingStrength.x * Mathf.Sin(_drunkTime * _timeOffset.x),
                _bouncingStrength.y * Mathf.Cos(_drunkTime * _timeOffset.y),
                0) * _drugsModule.Intoxication;
            
            SetTargetPosition(drunkOffset);
        }
    }

}
