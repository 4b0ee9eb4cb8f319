/*
 * Lets interfaces expose a component's gameObject and transform; MonoBehaviour's own properties
 * satisfy both without extra code.
 */
using UnityEngine;

public interface IBehaviour
{
	GameObject gameObject { get; }
	Transform transform { get; }
}
