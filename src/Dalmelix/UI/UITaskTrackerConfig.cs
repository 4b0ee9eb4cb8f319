/*
 * Asset holding the icon, icon tint and description color that TaskTrackerUI applies for one task
 * state; both colors default to white.
 */
using UnityEngine;

namespace Dalmelix.UI
{
    [CreateAssetMenu(menuName = "UI/Tasks/Create Tasks Tracker Config")]
    public class UITaskTrackerConfig : ScriptableObject
    {
        [field: SerializeField] public Sprite Icon { get; private set; }
        [field: SerializeField] public Color IconColor { get; private set; } = Color.white;
        [field: SerializeField] public Color DescriptionColor { get; private set; } = Color.white;
    }
}
