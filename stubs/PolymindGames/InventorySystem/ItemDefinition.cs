// Stand-in for PolymindGames' item data (framework): definitions with ids, references to them by id, and the inspector attribute.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PolymindGames.InventorySystem
{
    public abstract class DataDefinition<T> : ScriptableObject where T : DataDefinition<T>
    {
        private static readonly List<T> s_Definitions = new();

        [SerializeField] private int m_Id;

        public int Id => m_Id;

        // Ids are read at lookup time, since a loader sets the fields after OnEnable has run.
        public static T GetWithId(int id)
        {
            s_Definitions.RemoveAll(definition => definition == null);
            return s_Definitions.Find(definition => definition.Id == id);
        }

        protected virtual void OnEnable()
        {
            if (!s_Definitions.Contains((T)this))
                s_Definitions.Add((T)this);
        }
    }

    [Serializable]
    public struct DataIdReference<T> where T : DataDefinition<T>
    {
        [SerializeField] private int m_Value;

        public T Def => m_Value == 0 ? null : DataDefinition<T>.GetWithId(m_Value);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DataReferenceDetailsAttribute : PropertyAttribute
    {
        public bool HasLabel { get; set; }
        public bool HasIcon { get; set; }
    }

    [CreateAssetMenu(menuName = "Polymind Games/Items/Item Definition")]
    public class ItemDefinition : DataDefinition<ItemDefinition>
    {
    }
}
