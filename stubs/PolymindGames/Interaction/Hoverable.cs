// Stand-in for PolymindGames' IHoverable (framework): something the character can look at; global so that every caller sees it.
using System.Collections.Generic;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

public interface IHoverable
{
    GameObject gameObject { get; }
    Transform transform { get; }
    bool IsHoverable { get; }
    string Title { get; }

    event UnityAction<ICharacter> HoverStarted;
    event UnityAction<ICharacter> HoverEnded;
    event UnityAction HoverableStateChanged;

    IEnumerable<InteractionData> GetInteractions();
    void OnHoverStart(ICharacter character);
    void OnHoverEnd(ICharacter character);
}
