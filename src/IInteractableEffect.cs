using UnityEngine;

/// <summary>
/// Visual effect of a hoverable object (outline, state view): shown while hovered, and a
/// separate mark while the object is part of an active quest.
/// </summary>
public abstract class IInteractableEffect : MonoBehaviour
{
    public abstract void EnableEffect();
    public abstract void DisableEffect();
    public abstract void MarkQuestItem(bool state);
}
