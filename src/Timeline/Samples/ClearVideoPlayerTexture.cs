/*
 * Clears the VideoPlayer's target render texture to transparent colour and depth on Awake; Reset
 * fills in the player from the same GameObject.
 */
namespace Timeline.Samples;

using UnityEngine;
using UnityEngine.Video;

public class ClearVideoPlayerTexture : MonoBehaviour
{
    [SerializeField]
    VideoPlayer _videoPlayer;

    void Awake()
    {
        if (_videoPlayer != null && _videoPlayer.targetTexture != null)
        {
            ClearRenderTexture(_videoPlayer.targetTexture);
        }
    }

    public void ClearRenderTexture(RenderTexture renderTexture)
    {
        // GL.Clear acts on whichever render texture is active, so the previous one is saved here
        // and restored afterwards.
        RenderTexture activeRenderTexture = RenderTexture.active;
        RenderTexture.active = renderTexture;
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = activeRenderTexture;
    }

    void Reset()
    {
        _videoPlayer = GetComponent<VideoPlayer>();
    }
}
