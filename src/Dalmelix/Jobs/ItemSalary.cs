/*
 * Reward that spawns a prefab in front of the local player when applied; Setup and OnValidate do
 * nothing.
 */
using PolymindGames;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.Jobs
{
    [Serializable]
    public class ItemSalary : ISalary
    {
        [SerializeField] private GameObject _itemPrefab;
        /// <summary>
        /// Local-space offset from the player: one unit up and one unit forward.
        /// </summary>
        private readonly Vector3 _spawnOffset = new Vector3(0, 1f, 1f);
        public void Setup()
        {
        }

        public void Apply(Dictionary<string, object> data)
        {
            // TransformPoint turns the offset into world space, so the item appears in front of
            // wherever the player faces, but it is spawned with identity rotation.
            var spawnPosition = PolymindGames.Player.LocalPlayer.transform.TransformPoint(_spawnOffset);
            _itemPrefab.InstantiateSafe(spawnPosition, Quaternion.identity);
        }

        public void OnValidate(ScriptableObject root)
        {
        }
    }
}
