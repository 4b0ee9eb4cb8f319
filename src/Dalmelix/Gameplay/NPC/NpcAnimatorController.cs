/*
 * Maps NPC states onto Animator parameters and states through hashed names computed once. Setup
 * records the owning NpcPlayer, and every setter goes through the Animator property, which uses
 * the serialized animator or finds one among the children on first use. Walking and sitting are
 * bools driven by the state, the special states are played directly, and the car seat is an
 * integer parameter.
 */
using UnityEngine;

namespace Dalmelix.Gameplay.NPC
{
    /// <summary>
    /// Drives the NPC's animator: walking, sitting (in a car model's seat), talking, gesturing and
    /// the special states (dazed, blackout, chilling).
    /// </summary>
    public class NpcAnimatorController : MonoBehaviour, INpcAnimatorController
    {
        public static readonly int IsTalking = Animator.StringToHash("IsTalking");
        public static readonly int IsSitting = Animator.StringToHash("IsSitting");
        public static readonly int IsWalking = Animator.StringToHash("IsWalking");
        public static readonly int IsGesticulating = Animator.StringToHash("IsGesticulating");
        public static readonly int InCar = Animator.StringToHash("InCar");
        public static readonly int Chilling = Animator.StringToHash("Chilling");
        public static readonly int Blackout = Animator.StringToHash("Blackout");
        public static readonly int Dazed = Animator.StringToHash("Dazed");
        private static readonly int Idle = Animator.StringToHash("Idle");

        [SerializeField] private Animator _animator;

        /// <summary>
        /// Resolved lazily so that a missing serialized reference still finds an animator in the
        /// children; if none is found the property returns null.
        /// </summary>
        public Animator Animator
        {
            get
            {
                if (_animator == null)
                    _animator = GetComponentInChildren<Animator>();

                return _animator;
            }
        }

        public NpcPlayer Owner { get; private set; }

        public void Setup(NpcPlayer owner) => Owner = owner;

        public void SetAnimationState(NpcAnimationState state)
        {
            // Both bools are written for every state, so any state other than Walking or Sitting
            // clears them; for example Dazed sets both false and then plays the Dazed state.
            Animator.SetBool(IsWalking, state == NpcAnimationState.Walking);
            Animator.SetBool(IsSitting, state == NpcAnimationState.Sitting);

            switch (state)
            {
                case NpcAnimationState.Dazed:
                    Animator.Play(Dazed);
                    break;
                case NpcAnimationState.Blackout:
                    Animator.Play(Blackout);
                    break;
                case NpcAnimationState.Chilling:
                    Animator.Play(Chilling);
                    break;
                case NpcAnimationState.Idle:
                    Animator.Play(Idle);
                    break;
            }
        }

        public void SetCarSitting(NpcAnimationSitting carModel)
        {
            // The enum's integer value picks the seat pose; None also clears IsSitting.
            Animator.SetInteger(InCar, (int)carModel);
            Animator.SetBool(IsSitting, carModel != NpcAnimationSitting.None);
        }

        public void ResetAnimatorStates()
        {
            Animator.SetBool(IsTalking, false);
            Animator.SetBool(IsSitting, false);
            Animator.SetBool(IsWalking, false);
            Animator.SetBool(IsGesticulating, false);
            Animator.SetInteger(InCar, (int)NpcAnimationSitting.None);
        }

        public void ToggleTalking(bool toggle) => Animator.SetBool(IsTalking, toggle);

        public void ToggleGesticulation(bool toggle) => Animator.SetBool(IsGesticulating, toggle);
    }
}
