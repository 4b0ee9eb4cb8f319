/*
 * Asset holding an ordered list of speeches that DialoguesManager plays one after another,
 * skipping null entries.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using ScriptableObjectArchitecture;
using UnityEngine;
using UnityEngine.Audio;

namespace Dalmelix.Quests.Speeches
{
    [CreateAssetMenu(menuName = "Gameplay/Quests/Speech/Create Dialogue")]
    public class DialogueSO : UniqueScriptableObject
    {
        public List<Speech> _speeches = new List<Speech>();

        public List<Speech> Speeches => _speeches;
    }
}
