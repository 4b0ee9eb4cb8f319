/*
 * Gameplay manager that lists PaintColorData entries and converts each one into a PaintCore
 * CwColor.
 */
using System.Collections.Generic;
using Dalmelix.Vehicles;
using PaintCore;
using UnityEngine;

namespace Dalmelix.Managers
{
    public interface IColorsManager : IGameplayManager
    {
        CwColor GetCWColor(PaintColorData color);
        IEnumerable<PaintColorData> Colors { get; }
    }
}
