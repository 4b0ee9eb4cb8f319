/*
 * Component that assigns SwapPrefabList's static swapPrefabProperties to its public,
 * Inspector-visible array. The assignment runs only when Refresh is chosen, so the array holds
 * whatever was there at the last refresh.
 */
using UnityEngine;

namespace PrefabSwapperSuburb {

    /// <summary>
    /// Use it to visualize PrefabSwapper - refresh component to visualize
    /// </summary>
    [AddComponentMenu("PrefabSwapper/SwapPrefabListVisualizerSuburb")]
    public class SwapPrefabListVisualizer : MonoBehaviour {

        [Header("Use Rightclick > Refresh to refresh list")]
        public SwapPrefabList.SwapPrefabProperties[] prefabList;

        /// <summary>
        /// ContextMenu puts Refresh in the component's Inspector menu; nothing in this class calls
        /// it on its own.
        /// </summary>
        [ContextMenu("Refresh")]
        public void Refresh() {
            prefabList = SwapPrefabList.swapPrefabProperties;
            Debug.Log("PrefabSwapper ::: Refreshing visualization prefab list");
        }
    }
}
