using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Small helpers over engine types used across the game.
/// </summary>
public static class UnityEngineExtensions
{
    /// <summary>
    /// Runs the action after a delay in scaled or real time; stopping the coroutine cancels it.
    /// </summary>
    public static Coroutine InvokeAction(this MonoBehaviour behaviour, float delay, Action action, bool scaled = true)
    {
        return behaviour.StartCoroutine(Delayed(delay, action, scaled));
    }

    public static Coroutine InvokeNextFrame(this MonoBehaviour behaviour, Action action)
    {
        return behaviour.StartCoroutine(NextFrame(action));
    }

    public static Coroutine InvokeActionFramesDelayed(this MonoBehaviour behaviour, int frames, Action action)
    {
        return behaviour.StartCoroutine(FramesDelayed(frames, action));
    }

    /// <summary>
    /// Waits for the routine to finish, then runs the action.
    /// </summary>
    public static Coroutine OnCoroutineCompleted(this MonoBehaviour behaviour, Coroutine routine, Action onCompleted)
    {
        return behaviour.StartCoroutine(AfterRoutine(routine, onCompleted));
    }

    public static void TryStopCoroutine(this MonoBehaviour behaviour, ref Coroutine coroutine)
    {
        if (coroutine != null)
            behaviour.StopCoroutine(coroutine);

        coroutine = null;
    }

    /// <summary>
    /// Null when there is no prefab.
    /// </summary>
    public static GameObject InstantiateSafe(this GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null)
    {
        if (prefab == null)
            return null;

        return UnityEngine.Object.Instantiate(prefab, position, rotation, parent);
    }

    public static float RandomInRange(this Vector2 range) => Random.Range(range.x, range.y);

    /// <summary>
    /// Both ends included.
    /// </summary>
    public static int RandomInRange(this Vector2Int range) => Random.Range(range.x, range.y + 1);

    public static T GetRandom<T>(this IList<T> list)
    {
        return list == null || list.Count == 0 ? default : list[Random.Range(0, list.Count)];
    }

    /// <summary>
    /// Up to count different items in random order.
    /// </summary>
    public static IEnumerable<T> GetRandom<T>(this IList<T> list, int count)
    {
        List<T> copy = new List<T>(list);
        copy.Shuffle();
        return copy.GetRange(0, Mathf.Clamp(count, 0, copy.Count));
    }

    public static void Shuffle<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }

    public static bool IsInRange<T>(this IList<T> list, int index) => list != null && index >= 0 && index < list.Count;

    /// <summary>
    /// The default value when the index is out of range.
    /// </summary>
    public static T GetSafe<T>(this IList<T> list, int index) => list.IsInRange(index) ? list[index] : default;

    /// <summary>
    /// The index wraps around both ends, e.g. 5 in a list of 3 gives the item at 2.
    /// </summary>
    public static T GetLooped<T>(this IList<T> list, int index)
    {
        int count = list.Count;
        return list[((index % count) + count) % count];
    }

    public static float LerpBetween(this Vector2 range, float t) => Mathf.Lerp(range.x, range.y, t);

    /// <summary>
    /// Normalized direction from this point to the other.
    /// </summary>
    public static Vector3 Direction(this Vector3 from, Vector3 to) => (to - from).normalized;

    /// <summary>
    /// The object of the collider that was hit, also under a rigidbody (a car's own containers).
    /// </summary>
    public static GameObject GetTarget(this RaycastHit hit)
    {
        return hit.collider != null ? hit.collider.gameObject : null;
    }

    public static Color WithAlpha(this Color color, float alpha)
    {
        color.a = alpha;
        return color;
    }

    public static void SetAlpha(this Graphic graphic, float alpha)
    {
        graphic.color = graphic.color.WithAlpha(alpha);
    }

    public static Vector3 SetX(this Vector3 vector, float x)
    {
        vector.x = x;
        return vector;
    }

    /// <summary>
    /// Pins the rect horizontally at x of its parent (0 left, 1 right).
    /// </summary>
    public static void SetNormalizedAnchorPosition(this RectTransform rect, float x)
    {
        rect.anchorMin = new Vector2(x, rect.anchorMin.y);
        rect.anchorMax = new Vector2(x, rect.anchorMax.y);
        rect.anchoredPosition = Vector2.zero;
    }

    public static void DestroyChildren(this Transform transform)
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
            UnityEngine.Object.Destroy(transform.GetChild(i).gameObject);
    }

    /// <summary>
    /// Local position zero and local rotation identity; the scale is kept.
    /// </summary>
    public static void Reset(this Transform transform)
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
    }

    public static void ReplaceSharedMaterials(this Renderer renderer, Material material)
    {
        Material[] materials = renderer.sharedMaterials;

        for (int i = 0; i < materials.Length; i++)
            materials[i] = material;

        renderer.sharedMaterials = materials;
    }

    /// <summary>
    /// The layers the object's layer collides with.
    /// </summary>
    public static int GetPhysicsLayerMask(this GameObject gameObject)
    {
        int mask = 0;

        for (int layer = 0; layer < 32; layer++)
        {
            if (!Physics.GetIgnoreLayerCollision(gameObject.layer, layer))
                mask |= 1 << layer;
        }

        return mask;
    }

    private static IEnumerator Delayed(float delay, Action action, bool scaled)
    {
        if (scaled)
            yield return new WaitForSeconds(delay);
        else
            yield return new WaitForSecondsRealtime(delay);

        action?.Invoke();
    }

    private static IEnumerator FramesDelayed(int frames, Action action)
    {
        for (int i = 0; i < frames; i++)
            yield return null;

        action?.Invoke();
    }

    private static IEnumerator AfterRoutine(Coroutine routine, Action action)
    {
        if (routine != null)
            yield return routine;

        action?.Invoke();
    }

    private static IEnumerator NextFrame(Action action)
    {
        yield return null;
        action?.Invoke();
    }
}
