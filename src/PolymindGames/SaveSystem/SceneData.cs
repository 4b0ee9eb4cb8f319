namespace PolymindGames.SaveSystem;

using System.Collections.Generic;

/// <summary>
/// Saveable scene data container.
/// </summary>
[System.Serializable]
public class SceneData
{
    public string Name;
    /// <summary>
    /// Readonly fixes the dictionary reference only. Its entries, keyed by string, can still be
    /// changed.
    /// </summary>
    public readonly Dictionary<string, SaveableObject.Data> Objects = new Dictionary<string, SaveableObject.Data>();
}
