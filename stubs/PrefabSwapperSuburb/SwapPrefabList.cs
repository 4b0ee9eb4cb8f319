// Stand-in for the Prefab Swapper package's SwapPrefabList: the shared list of swap entries.
using System;
using UnityEngine;

namespace PrefabSwapperSuburb
{
    public class SwapPrefabList : MonoBehaviour
    {
        public static SwapPrefabProperties[] swapPrefabProperties = new SwapPrefabProperties[0];

        [Serializable]
        public class SwapPrefabProperties { }
    }
}
