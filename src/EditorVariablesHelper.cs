/// <summary>
/// Constant path strings rooted at Gameplay/, with Setup, Car, Interactables and Jobs subpaths.
/// </summary>
public static class EditorVariablesHelper
{
    public const string SCRIPTABLE_ROOT_PATH = "Gameplay/";
    public const string SCRIPTABLE_SETUP_PATH= "Gameplay/Setup/";
    public const string SCRIPTABLE_CAR_PATH= "Gameplay/Car/";
    public const string SCRIPTABLE_INTERACTABLES_PATH= "Gameplay/Interactables/";
    public const string SCRIPTABLE_JOBS_PATH = "Gameplay/Jobs";
}
