/*
 * Wraps a delegate as an IInputHandler: HandleInput forwards the phase to the callback and returns
 * whether it took the input.
 */
using System;
using PolymindGames.WieldableSystem;

namespace Dalmelix.Player
{
    public class ActionInputHandler : IInputHandler
    {
        private readonly Func<UsePhase, bool> _callback;

        public ActionInputHandler(Func<UsePhase, bool> callback)
        {
            _callback = callback;
        }

        public bool HandleInput(UsePhase phase)
        {
            return _callback(phase);
        }
    }
}
