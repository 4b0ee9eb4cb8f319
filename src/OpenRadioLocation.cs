/*
 * Opens the music player's streaming folder with the system handler, but only if that directory
 * exists.
 */
using System.IO;
using Dalmelix.Interactables;
using UnityEngine;

public class OpenRadioLocation : MonoBehaviour
{
    public void Open()
    {
        if (Directory.Exists(MusicPlayerBehaviour.STREAMING_PATH))
        {
            Application.OpenURL(MusicPlayerBehaviour.STREAMING_PATH);
        }
    }
}
