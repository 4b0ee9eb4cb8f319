/*
 * Singleton trigger volume that reports whether any car from the assigned LevelManager currently
 * sits inside this object's collider, recomputing the answer on every query.
 */
using UnityEngine;
using Dalmelix.Managers;
using Dalmelix.Vehicles;


[RequireComponent(typeof(Collider))]

public class GarageStateChecker : MonoBehaviour
{
    public static GarageStateChecker Instance;


    [SerializeField]
    private LevelManager _levelManager;
    private Collider _collider;
    private bool _garageOccupied = false;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            // A later duplicate removes its own GameObject so Instance keeps pointing at the first
            // checker.
            Destroy(gameObject);
        }

        _collider = GetComponent<Collider>();
    }

    public bool IsGarageOccupied()
    {
        CheckForCar();

        return _garageOccupied;
    }

    /// <summary>
    /// Resets the flag first, then stops at the first car found; bounds is the world axis-aligned
    /// box, so rotated colliders test a larger region.
    /// </summary>
    private void CheckForCar()
    {
        _garageOccupied = false;
        foreach (Car car in _levelManager.GetAllCars())
        {
            if (car == null)
                continue;
            if (_collider.bounds.Contains(car.transform.position))
            {
                _garageOccupied = true;
                return;

            }
        }
    }
}
