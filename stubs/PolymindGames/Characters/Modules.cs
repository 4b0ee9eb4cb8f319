// Stand-in for PolymindGames' player modules (framework): motor, look, camera FOV, movement, damage receiver and hitbox, as plain state holders; on foot the motor walks the character by its movement controller's velocity.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PolymindGames
{
    public interface ICharacterMotor : ICharacterModule
    {
        void Teleport(Vector3 position, Quaternion rotation);
        void SetSimulationState(bool simulate);
    }

    public interface ILookHandler : ICharacterModule
    {
        event UnityAction<bool> ZoomChanged;
        void SetZoom(bool zoom);
        void SetSensitivity(float sensitivity);
        void SetInvert(bool invert);
    }

    public interface ICameraFOVHandler : ICharacterModule
    {
        Camera UnityWorldCamera { get; }
        void SetTargetFOV(float fov);
        void RegisterVirtualCamera(Component virtualCamera);
        void UnregisterVirtualCamera(Component virtualCamera);
    }

    public interface ICharacterDamageReceiver : ICharacterModule
    {
        void SetReceivingState(bool receive);
    }

    // A collider part of a character's body; the owner is the character above it.
    public class CharacterHitbox : MonoBehaviour
    {
        private Character m_Owner;

        public ICharacter Owner => m_Owner ??= GetComponentInParent<Character>(true);
    }

    public class CharacterMotor : CharacterBehaviour, ICharacterMotor
    {
        public bool IsSimulating { get; private set; } = true;

        public void Teleport(Vector3 position, Quaternion rotation)
        {
            Transform root = Character != null ? Character.transform : transform;
            root.position = position;
            root.rotation = rotation;
        }

        public void SetSimulationState(bool simulate) => IsSimulating = simulate;

        // While it simulates, the character moves by the velocity its movement controller asks for.
        private void FixedUpdate()
        {
            if (IsSimulating && GetModule<MovementSystem.MovementController>() is { } movement)
                (Character != null ? Character.transform : transform).position += movement.Velocity * Time.fixedDeltaTime;
        }
    }

    public class LookHandler : CharacterBehaviour, ILookHandler
    {
        public bool IsZoomed { get; private set; }
        public float Sensitivity { get; private set; } = 1f;
        public bool IsInverted { get; private set; }

        public event UnityAction<bool> ZoomChanged;

        public void SetZoom(bool zoom)
        {
            if (zoom == IsZoomed)
                return;

            IsZoomed = zoom;
            ZoomChanged?.Invoke(zoom);
        }

        public void SetSensitivity(float sensitivity) => Sensitivity = sensitivity;

        public void SetInvert(bool invert) => IsInverted = invert;
    }

    public class CameraFOVHandler : CharacterBehaviour, ICameraFOVHandler
    {
        [SerializeField] private Camera m_Camera;

        private readonly List<Component> m_VirtualCameras = new();

        public Camera UnityWorldCamera => m_Camera;
        public float TargetFOV { get; private set; } = 60f;
        public Component ActiveVirtualCamera => m_VirtualCameras.Count > 0 ? m_VirtualCameras[^1] : null;

        public void SetTargetFOV(float fov) => TargetFOV = fov;

        public void RegisterVirtualCamera(Component virtualCamera)
        {
            if (virtualCamera != null && !m_VirtualCameras.Contains(virtualCamera))
                m_VirtualCameras.Add(virtualCamera);
        }

        public void UnregisterVirtualCamera(Component virtualCamera) => m_VirtualCameras.Remove(virtualCamera);
    }

    public class CharacterDamageReceiver : CharacterBehaviour, ICharacterDamageReceiver
    {
        public bool IsReceiving { get; private set; } = true;

        public void SetReceivingState(bool receive) => IsReceiving = receive;
    }
}

namespace PolymindGames.MovementSystem
{
    public interface IMovementController : ICharacterModule
    {
        MovementModifierGroup VelocityModifier { get; }
    }

    // A product of value sources; each added source multiplies the result.
    public sealed class MovementModifierGroup
    {
        private readonly List<Func<float>> m_Modifiers = new();

        public void Add(Func<float> modifier)
        {
            if (modifier != null)
                m_Modifiers.Add(modifier);
        }

        public float EvaluateValue()
        {
            float value = 1f;
            foreach (Func<float> modifier in m_Modifiers)
                value *= modifier();

            return value;
        }
    }

    // Walks along the view's flattened forward and right by the move input, at the walking speed times the modifier.
    public class MovementController : CharacterBehaviour, IMovementController
    {
        [SerializeField] private float m_WalkSpeed = 3f;

        public MovementModifierGroup VelocityModifier { get; } = new();
        public Vector2 MoveInput { get; set; }

        public Vector3 Velocity
        {
            get
            {
                Transform view = Character != null ? Character.ViewTransform : transform;
                Vector3 forward = Vector3.ProjectOnPlane(view.forward, Vector3.up).normalized;
                Vector3 right = Vector3.ProjectOnPlane(view.right, Vector3.up).normalized;
                return (forward * MoveInput.y + right * MoveInput.x) * (m_WalkSpeed * VelocityModifier.EvaluateValue());
            }
        }
    }
}
