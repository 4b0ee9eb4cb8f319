namespace Dalmelix.Managers
{
    /// <summary>
    /// How a job is completed: whether the result panel shows, the car is removed, and whether an
    /// unfinished job is completed anyway.
    /// </summary>
    public class JobCompleteConfig
    {
        public bool ShowResult { get; }
        public bool RemoveCar { get; }
        public bool Force { get; }

        public JobCompleteConfig(bool showResult, bool removeCar, bool force = false)
        {
            ShowResult = showResult;
            RemoveCar = removeCar;
            Force = force;
        }
    }
}
