using Dalmelix.Gameplay.NPC;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// Forward and Backwards are +1 and -1, so the value can act as a speed sign; Stop is zero.
/// </summary>
public enum WalkerMoveDirection
{
    Forward = 1,
    Stop = 0,
    Backwards = -1,
}

public enum WalkerMoveType
{
    OneShot,
    Reverse,
    // Back to the start and play again
    Loop
}
