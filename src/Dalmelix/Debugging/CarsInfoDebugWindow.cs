/*
 * Debug overlay that lists the level's cars as clickable headers and shows paint and mess details
 * for the selected one. Awake spawns a fixed pool of hidden headers. While the canvas is shown,
 * RefreshCars runs once a second to bind the headers to the current car list, and Update redraws
 * the selected car's details each time the cooldown is ready. Selection changes only through
 * SelectCar, and both SelectCar and the cooldown tick redraw through UpdateView.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dalmelix.Managers;
using Dalmelix.Mess;
using Dalmelix.UI;
using Dalmelix.Vehicles;
using TMPro;
using UnityEngine;

namespace Dalmelix.Debugging
{
	public class CarsInfoDebugWindow : MonoBehaviour
	{
		[SerializeField] private Canvas _canvas;

		[SerializeField] private RectTransform _carsContent;
		[SerializeField] private TMP_Text _carName;

		[SerializeField] private TMP_Text _infoText;

		[SerializeField] private RectTransform _carHeaderPrefab;
		private List<RectTransform> _cars = new();
		[SerializeField] private MessDetailsInfoUI _messDetails;

		private readonly List<RectTransform> _spawnedHeaders = new List<RectTransform>();
		/// <summary>
		/// Gates Update so the selected car's details are rebuilt only when the cooldown is ready,
		/// not every frame.
		/// </summary>
		private readonly Cooldown _refreshCooldown = new(0.25f);

		private Car _activeCar;

		private void Awake()
		{
			// The window survives scene loads, so the pool and the selection outlive a level;
			// RefreshCars clears a selection whose car is gone.
			DontDestroyOnLoad(gameObject);
			// The pool is fixed at ten headers, so cars after the tenth get no header.
			for (var i = 0; i < 10; i++)
			{
				var header = Instantiate(_carHeaderPrefab, _carsContent);
				header.gameObject.SetActive(false);
				_spawnedHeaders.Add(header);
			}
		}

		private void Start()
		{
			Show(false);
		}

		public void Show(bool visible)
		{
			_canvas.enabled = visible;
			if (visible)
			{
				// Binds the headers at once and then every second until Show(false) calls
				// CancelInvoke.
				InvokeRepeating(nameof(RefreshCars), 0f, 1f);
			}
			else
				CancelInvoke();
		}

		private void RefreshCars()
		{
			if (GameplayManager.TryGetManager<ILevelManager>(out var levelManager))
			{
				// Every header is hidden first, so headers left over from a longer previous list
				// don't stay visible.
				_spawnedHeaders.ForEach(x => x.gameObject.SetActive(false));
				var cars = levelManager.GetAllCars().ToList();
				var i = 0;
				foreach (var car in cars)
				{
					if (i >= _spawnedHeaders.Count)
						break;

					var button = _spawnedHeaders[i++];
					button.gameObject.SetActive(true);
					button.GetComponentInChildren<TMP_Text>().text = car.Identifier.CarName;

					var buttonComponent = button.GetComponent<UnityEngine.UI.Button>();
					// Headers are reused on each refresh, so old listeners must be removed or one
					// click would also select cars bound earlier.
					buttonComponent.onClick.RemoveAllListeners();
					buttonComponent.onClick.AddListener(() => { SelectCar(car); });
				}

				// A selected car that has left the level is deselected, which clears the view.
				if (_activeCar != null && !cars.Contains(_activeCar))
				{
					SelectCar(null);
				}
			}
		}

		private string CollectInfo(Car car)
		{
			var sb = new StringBuilder();

			if (car.TryGetModule<ICarBodyModule>(out var carBodyModule))
			{
				// Writes one line for each PaintableProperty value, with its pixel count and
				// normalized progress.
				foreach (var property in System.Enum.GetValues(typeof(PaintableProperty)))
				{
					var paintableProperty = (PaintableProperty) property;
					var pixels = carBodyModule.CalculatePixels(paintableProperty);
					var progress = carBodyModule.CalculateNormalizedAmount(paintableProperty);

					sb.AppendLine($"For: {property} pixels is: {pixels} and progress: {progress}");
				}

				if (GameplayManager.TryGetManager<IColorsManager>(out var colorsManager))
				{
					foreach (var color in colorsManager.Colors)
					{
						var pixels = carBodyModule.GetPaintPixels(color);
						var progress = carBodyModule.CalculateTotalPaintProgress(color);

						sb.AppendLine($"For color: {color.ColorName} painted pixels: {pixels} and progress: {progress}");
					}
				}
			}

			return sb.ToString();
		}

		public void SelectCar(Car car)
		{
			// Selecting the current car again does nothing; passing null clears the selection.
			if (_activeCar == car)
			{
				return;
			}

			_activeCar = car;
			UpdateView();
		}

		private void Update()
		{
			if (!_canvas.enabled)
				return;

			if (!_refreshCooldown.IsReady)
				return;

			_refreshCooldown.Consume();
			UpdateView();
		}

		private void UpdateView()
		{
			if (_activeCar == null)
			{
				_carName.text = string.Empty;
				_infoText.text = string.Empty;
				// With nothing selected, an empty MessData resets the mess panel.
				_messDetails.Setup(new MessData(new List<MessEntity>()));
				return;
			}

			_carName.text = _activeCar.Identifier.CarName;
			_infoText.text = CollectInfo(_activeCar);

			// If the car has no mess module, the mess panel keeps what it showed before.
			if (_activeCar.TryGetModule<ICarMessModule>(out var carMessModule))
			{
				_messDetails.Setup(carMessModule.CalculateMess());
			}
		}
	}
}
