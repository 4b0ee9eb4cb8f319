// Stand-in for Unity's UnityEngine.Animations constraints (engine): a parent constraint's sources and switches; it moves nothing.
using System.Collections.Generic;

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    /// <summary>
    /// Sources and switches are only stored here, while Unity's constraint moves and turns its
    /// object toward the weighted sources while active.
    /// </summary>
    public class ParentConstraint : Behaviour
    {
        [SerializeField] private List<ConstraintSource> m_Sources = new List<ConstraintSource>();

        public bool constraintActive { get; set; }
        public float weight { get; set; } = 1f;
        public Vector3 translationAtRest { get; set; }
        public Vector3 rotationAtRest { get; set; }
        public int sourceCount => m_Sources.Count;

        public int AddSource(ConstraintSource source)
        {
            m_Sources.Add(source);
            return m_Sources.Count - 1;
        }

        public void RemoveSource(int index) => m_Sources.RemoveAt(index);
    }
}

namespace UnityEngine.AI
{
    public partial class NavMeshAgent : Behaviour
    {
    }
}
