/*
 * Static public delegate fields, not events, that signal save errors with a string, save
 * completion and load completion.
 */
using System;
using ES3Internal;

public static class ES3Events
{
    public static Action<string> FileSaveError;
    public static Action SaveCompleted;
    public static Action LoadCompleted;
}
