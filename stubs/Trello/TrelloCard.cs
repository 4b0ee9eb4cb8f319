// Stand-in for the Unity Trello package's TrelloCard: the card that TrelloPoster records.
using System;

namespace Trello
{
    [Serializable]
    public class TrelloCard
    {
        public string name;
        public string desc;
        public string pos;
        public string idList;

        public TrelloCard(string name, string description, string position, string listId)
        {
            this.name = name;
            desc = description;
            pos = position;
            idList = listId;
        }
    }
}
