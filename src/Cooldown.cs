using System;
using UnityEngine;

/// <summary>
/// A timer that is ready at first; Consume makes it wait for its duration (or a given time)
/// from now on the game clock.
/// </summary>
[Serializable]
public class Cooldown
{
    [SerializeField] private float _duration;

    private float _readyTime = float.NegativeInfinity;

    public bool IsReady => Time.time >= _readyTime;

    public Cooldown(float seconds)
    {
        _duration = seconds;
    }

    public void Consume() => Consume(_duration);

    public void Consume(float seconds)
    {
        _readyTime = Time.time + seconds;
    }
}
