using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs actions later from code that has no MonoBehaviour of its own, on a hidden runner object
/// that survives scene loads.
/// </summary>
public static class Invoker
{
    private class InvokerRunner : MonoBehaviour
    {
    }

    private static InvokerRunner _runner;

    private static InvokerRunner Runner
    {
        get
        {
            if (_runner == null)
            {
                GameObject owner = new GameObject("[Invoker]");
                owner.hideFlags = HideFlags.HideAndDontSave;
                UnityEngine.Object.DontDestroyOnLoad(owner);
                _runner = owner.AddComponent<InvokerRunner>();
            }

            return _runner;
        }
    }

    public static void InvokeNextFrame(Action action)
    {
        Runner.StartCoroutine(NextFrame(action));
    }

    /// <summary>
    /// Runs the action on the first frame the condition holds, checked from this frame on.
    /// </summary>
    public static void InvokeWhen(Func<bool> condition, Action action)
    {
        Runner.StartCoroutine(When(condition, action));
    }

    private static IEnumerator NextFrame(Action action)
    {
        yield return null;
        action?.Invoke();
    }

    private static IEnumerator When(Func<bool> condition, Action action)
    {
        while (!condition())
            yield return null;

        action?.Invoke();
    }
}
