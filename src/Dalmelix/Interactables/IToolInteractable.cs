/*
 * Target a WorkshopTool can act on. CanBeUsed checks first, Use applies the tool with a UseAction
 * and returns a bool, and hover callbacks are included.
 */
using PolymindGames.InputSystem.Behaviours;
using UnityEngine;

namespace Dalmelix.Interactables
{
    public interface IToolInteractable : IBehaviour
    {
        bool CanBeUsed(WorkshopTool tool);
        bool Use(WorkshopTool tool, UseAction useAction);
        void OnHoverEnter(WorkshopTool tool);
        void OnHoverExit(WorkshopTool tool);
    }
}
