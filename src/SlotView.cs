/*
 * Drives a set of preview renderers from three flags: visible, quest-marked and hovered. Each
 * setter stores its flag and reruns UpdateView, which shows the renderers when the slot is visible
 * or quest-marked and then picks a material by priority: hovered first, then quest, then default.
 * SetState and MarkHovered also raise UnityEvents with the new value, while MarkQuest raises none.
 */
using System.Collections.Generic;
using BlackboardSystem;
using UnityEngine;
using UnityEngine.Events;

public class SlotView : MonoBehaviour
{
   /// <summary>
   /// Filled from the children by Reset in the editor, or replaced through SetPreviewRenderers.
   /// </summary>
   [SerializeField] private List<Renderer> _previewRenderers = new();
   [SerializeField] private BlackboardValue _defaultMaterial  = new(AnyValue.ValueType.Material);
   [SerializeField] private BlackboardValue _hoveredMaterial  = new(AnyValue.ValueType.Material);
   [SerializeField] private BlackboardValue _questMaterial    = new(AnyValue.ValueType.Material);

   public bool IsVisible { get; private set; }
   
   private bool _isHovered;
   private bool _isQuest;
   
   public UnityEvent<bool> HoverChanged = new();
   public UnityEvent<bool> StateChanged = new();

   private void Reset()
   {
      GetComponentsInChildren(_previewRenderers);
   }

   public void SetPreviewRenderers(List<Renderer> renderers)
   {
      // Keeps the caller's own list and does not refresh the view, so the new renderers only pick
      // up the current state on the next setter call.
      _previewRenderers = renderers;
   }
   
   private void Awake()
   {
      // All flags start false, so the renderers begin disabled.
      UpdateView();
   }

   public void SetState(bool visible)
   {
      IsVisible = visible;
      UpdateView();
      // Raised on every call, even when the value did not change.
      StateChanged?.Invoke(visible);
   }
   
   public void MarkQuest(bool quest)
   {
      _isQuest = quest;
      UpdateView();
   }

   public void MarkHovered(bool hovered)
   {
      _isHovered = hovered;
      UpdateView();
      HoverChanged?.Invoke(_isHovered);
   }

   private void UpdateView()
   {
      // A quest mark forces the slot visible; for example, IsVisible false, quest true and hovered
      // true shows the renderers with the hovered material.
      var isVisible = IsVisible || _isQuest;
      SetView(isVisible);
      // Hidden renderers keep whatever material they last had.
      if (!isVisible)
         return;
      var material = _isHovered ? _hoveredMaterial.GetValue<Material>() : _isQuest ? _questMaterial.GetValue<Material>() : _defaultMaterial.GetValue<Material>();
      SetMaterial(material);
   }
   
   private void SetView(bool isVisible)
   {
      foreach (Renderer render in _previewRenderers)
         render.enabled = isVisible;
   }

   private void SetMaterial(Material material)
   {
      foreach (Renderer render in _previewRenderers) render.ReplaceSharedMaterials(material);
   }

}
