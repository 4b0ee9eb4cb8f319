// Stand-in for the Steamworks.NET SteamManager component: starts nothing and reports Steam as not initialized.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized => false;
}
