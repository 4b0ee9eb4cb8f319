/*
 * Component with a usable flag, used with an InteractionAction.
 */
using UnityEngine;

namespace Dalmelix.Player
{
    public interface IUsable : IBehaviour
    {
        bool IsUsable { get; }
        void Use(InteractionAction useAction);
    }
}
