/*
 * Builds a hidden debug panel with one toggle per entry in a fixed list of scene-hiding options,
 * where each entry is a small IDisableInstance subclass that supplies a label and a SetState
 * action. Start clones the row prefab under the parent for each entry, sets the label and wires
 * the toggle's value change straight to SetState, then hides the canvas. Show turns the canvas on
 * or off later. A toggle set to true shows or draws its target, and false hides it.
 */
using Dalmelix.Interactables;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.Debugging
{
    public class DisableObjectsDebugWindow : MonoBehaviour
    {
        /// <summary>
        /// Sets which rows appear and in what order; one row is built per entry.
        /// </summary>
        private readonly IDisableInstance[] _config = new[] { new DisableTerrain() as IDisableInstance, new DisableFoliage(), new DisableTypeInstance<DummyCar>(), new DisableTypeInstance<CollectablesSpawner>(), new DisableObjectWithName("Plot_ToolsStore"), new DisableObjectWithName("Plot_Scrapyard"), new DisableObjectWithName("Plot_Monopoly") };
        
        [SerializeField] 
        private Canvas _canvas;
        [SerializeField] 
        private RectTransform _parent;
        [SerializeField] 
        private RectTransform _prefab;

        public void Start()
        {
            foreach (var instance in _config)
            {
                RectTransform control = Instantiate(_prefab, _parent);
                // Each clone is activated, so a template kept inactive in the scene still gives
                // visible rows.
                control.gameObject.SetActive(true);
                control.GetComponentInChildren<TMP_Text>().text = instance.Name;
                // The toggle's new value is passed straight to SetState, and nothing runs until
                // the user changes a toggle.
                control.GetComponentInChildren<Toggle>().onValueChanged.AddListener(instance.SetState);
            }
            
            _canvas.enabled = false;
        }

        public void Show(bool state)
        {
            _canvas.enabled = state;
        }
        
        public abstract class IDisableInstance
        {
            public abstract string Name { get; }
            
            public abstract void SetState(bool state);
        }

        public class DisableTypeInstance<T> : IDisableInstance where T : MonoBehaviour
        {
            public override string Name => typeof(T).Name;

            public override void SetState(bool state)
            {
                // Inactive objects are included so that objects hidden earlier can be shown again.
                T[] instances = FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None);
                foreach (T instance in instances)
                {
                    instance.gameObject.SetActive(state);
                }
            }
        }

        public class DisableObjectWithName : IDisableInstance
        {
            public override string Name { get; }

            public DisableObjectWithName(string name)
            {
                Name = name;
            }

            public override void SetState(bool state)
            {
                GameObject.Find(Name)?.SetActive(state);
            }
        }
        
        public class DisableFoliage : IDisableInstance
        {
            public override string Name => "Draw Foliage";

            public override void SetState(bool state)
            {
                // Acts on a single Terrain found in the scene; with none, nothing happens.
                Terrain terrain = FindAnyObjectByType<Terrain>();
                
                if(terrain)
                    terrain.drawTreesAndFoliage = state;
            }
        }
        
        public class DisableTerrain : IDisableInstance
        {
            public override string Name => "Draw Terrain";

            public override void SetState(bool state)
            {
                Terrain terrain = FindAnyObjectByType<Terrain>();
                
                if(terrain)
                    terrain.drawHeightmap = state;
            }
        }
    }
}
