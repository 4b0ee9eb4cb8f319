using System.Collections.Generic;

namespace Dalmelix
{
    public partial class ComponentsCache<T>
    {
        /// <summary>
        /// Appends to the list every cached component that is a TType, in hierarchy order.
        /// </summary>
        public void GetComponents<TType>(ref List<TType> components)
        {
            components ??= new List<TType>();

            foreach (var component in Components)
            {
                if (component is TType typed)
                    components.Add(typed);
            }
        }
    }
}
