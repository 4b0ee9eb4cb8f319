namespace BrainFailProductions.PolyFew.AsImpL
{
    /// <summary>
    /// Enum to define the prefix for the base path of the file
    /// We cannot use System.Enviornment.Folder from .NET 3.5, but this avoids trouble with the limited support in Unity
    /// https://msdn.microsoft.com/en-us/library/system.environment.specialfolder(v=vs.95).aspx
    /// </summary>
    public enum RootPathEnum
    {
        /// <summary>
        /// Base path is an URL (i.e. 3D model to download)
        /// </summary>
        Url,
        /// <summary>
        /// <c>Application.dataPath</c>
        /// </summary>
        DataPath,
        /// <summary>
        /// Folder containing <c>Application.dataPath</c>
        /// </summary>
        DataPathParent,
        /// <summary>
        /// <c>Application.persistentDataPath</c>
        /// </summary>
        PersistentDataPath,
        /// <summary>
        /// Current path as denoted by <c>Directory.GetCurrentDirectory ()</c>
        /// </summary>
        CurrentPath,
    }
}
