// Stand-in for Unity's Animator (engine): parameters and the current state by hash, timed by the stand-in clock; no animation.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public float length { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    public partial class Animator : Behaviour
    {
        private readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
        private int m_State;
        private float m_StateStart;

        public float speed { get; set; } = 1f;

        // FNV-1a over the UTF-8 bytes: stable across runs, like Unity's hashes.
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            // Unity computes these hashes another way, so the numbers differ from Unity's, and a
            // hash copied from the real engine will not match a name here.
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty)) hash = (hash ^ b) * 16777619;
            return (int)hash;
        }

        private T Get<T>(int id) => m_Parameters.TryGetValue(id, out object v) && v is T t ? t : default;

        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => m_Parameters[id] = value;

        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => m_Parameters[id] = value;

        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => m_Parameters[id] = value;

        // With no state machine nothing consumes a trigger, so it stays set.
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => m_Parameters[id] = true;

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => Play(StringToHash(stateName), layer, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            // The layer is ignored: the animator holds one current state for all layers.
            m_State = stateNameHash;
            m_StateStart = Time.time - normalizedTime;
        }

        // States last one second, so normalizedTime counts seconds (times speed) since the state began.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo
        {
            shortNameHash = m_State,
            length = 1f,
            normalizedTime = (Time.time - m_StateStart) * speed
        };
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
