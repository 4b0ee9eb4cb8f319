namespace Dalmelix.Vehicles
{
    /// <summary>
    /// The bike under its older name, kept for the save type and the possession hint that name it.
    /// </summary>
    public class BicycleVehicle : BikeVehicleController
    {
    }
}
