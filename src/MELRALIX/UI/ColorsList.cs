using System.Collections.Generic;
using UnityEngine;

namespace MELRALIX.UI
{
    /// <summary>
    /// Plain list asset of colours offered by a picker, in inspector order.
    /// </summary>
    [CreateAssetMenu(menuName = "UI/Create Colors List")]
    public class ColorsList : ScriptableObject
    {
        [SerializeField] private List<Color> _colors = new();

        public IEnumerable<Color> Colors => _colors;
    }
}
