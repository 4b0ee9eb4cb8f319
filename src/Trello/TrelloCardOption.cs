/*
 * Serializable name and id pair, built once through the constructor and exposed through read-only
 * properties.
 */
using System;
using UnityEngine;

namespace Trello
{
    [Serializable]
    public class TrelloCardOption
    {
        #region Constructor

        public TrelloCardOption(string name, string id)
        {
            this.name = name;
            this.id = id;
        }

        #endregion // Constructor

        #region Properties

        public string Name { get { return name; } }
        public string Id { get { return id; } }

        #endregion // Properties

        /// <summary>
        /// Private fields keep SerializeField so Unity still serializes them.
        /// </summary>
        [SerializeField]
        private string name;
        [SerializeField]
        private string id;
    }
}
