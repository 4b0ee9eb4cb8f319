// Stand-in for the Unity Trello package's TrelloPoster: records each card into a file under the persistent data path; nothing is sent.
using System;
using System.Collections;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Trello
{
    /// <summary>
    /// Each poster is an asset made from the editor's create menu.
    /// </summary>
    [CreateAssetMenu(menuName = "Trello/Trello Poster")]
    public class TrelloPoster : ScriptableObject
    {
        /// <summary>
        /// Each call appends one JSON object on its own line to this file in the persistent data
        /// folder.
        /// </summary>
        public const string CardsFileName = "trello_cards.jsonl";

        [SerializeField]
        private TrelloCardOption[] _trelloCardListOptions = new TrelloCardOption[0];
        [SerializeField]
        private TrelloCardOption[] _trelloCardLabelOptions = new TrelloCardOption[0];

        public TrelloCardOption[] TrelloCardListOptions => _trelloCardListOptions;
        public TrelloCardOption[] TrelloCardLabelOptions => _trelloCardLabelOptions;

        /// <summary>
        /// The iterator body runs only when it is enumerated, for example by StartCoroutine, so a
        /// bare call writes nothing. Once started it writes at once and ends without waiting a
        /// frame.
        /// </summary>
        public IEnumerator PostCard(TrelloCard card)
        {
            string path = Path.Combine(Application.persistentDataPath, CardsFileName);
            // This creates the persistent data folder if it is missing and does nothing when it
            // already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.AppendAllText(path, JsonConvert.SerializeObject(card) + Environment.NewLine);
            Debug.Log($"Trello card recorded (not sent): {card.name}");
            yield break;
        }
    }
}

