using UnityEngine;

/// <summary>
/// Text forms of durations for the UI.
/// </summary>
public static class StringFormater
{
    /// <summary>
    /// "mm:ss", minutes not wrapped at an hour; negative times read as zero.
    /// </summary>
    public static string FormatToMinutes(float seconds)
    {
        int total = Mathf.Max(0, Mathf.FloorToInt(seconds));
        return $"{total / 60:00}:{total % 60:00}";
    }

    /// <summary>
    /// "h:mm:ss", e.g. 3725 gives "1:02:05".
    /// </summary>
    public static string FormatSecondsToCompleteTime(int seconds)
    {
        int total = Mathf.Max(0, seconds);
        return $"{total / 3600}:{total / 60 % 60:00}:{total % 60:00}";
    }
}
