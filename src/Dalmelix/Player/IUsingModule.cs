/*
 * Character module exposing PoutingTransform and DrinkingTransform, and a Use call that returns a
 * bool.
 */
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Player
{
    public interface IUsingModule : ICharacterModule
    {
        Transform PoutingTransform { get; }
        Transform DrinkingTransform { get; }
        bool Use(InteractionAction useAction);
    }
}
