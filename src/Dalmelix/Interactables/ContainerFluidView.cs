/*
 * Drives a fluid material's tint and fill level from a FluidContainerBehaviour, refreshing at
 * Start and whenever the amount changes.
 */
using UnityEngine;

namespace Dalmelix.Interactables
{
	public class ContainerFluidView : MonoBehaviour
	{
		[SerializeField]
		private FluidContainerBehaviour _container;
		[SerializeField]
		private MeshRenderer _renderer;

		[SerializeField]
		private string _colorParam = "_Tint";
		[SerializeField]
		private string _amountParam = "_FillAmount";

		[SerializeField]
		private Vector2 _containerSize;

		private void OnEnable()
		{
			_container.OnAmountChanged += UpdateView;
		}

		private void OnDisable()
		{
			_container.OnAmountChanged -= UpdateView;
		}

		private void Start()
		{
			UpdateView();
		}

		private void UpdateView()
		{
			var fluid = _container.Fluid;
			// Renderer.material gives this renderer its own material instance, so the edits don't
			// reach the shared asset.
			var material = _renderer.material;
			material.SetColor(_colorParam, fluid.Color);
			// The fill level goes in the Y component: NormalizedFill mapped across the
			// _containerSize range.
			material.SetVector(_amountParam, new Vector4(0, _containerSize.LerpBetween(_container.NormalizedFill), 0, 0));
		}
	}
}
