/*
 * Asset holding an editable list of car paint color entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.Vehicles
{
    [CreateAssetMenu(menuName = "Gameplay/Car/Create Paint Color List")]
    public class PaintColorsList : ScriptableObject
    {
        public List<PaintColorData> Colors = new List<PaintColorData>();
    }
}
