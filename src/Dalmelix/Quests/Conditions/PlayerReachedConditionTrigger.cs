/*
 * Completes the quest condition when the player, or a vehicle the player possesses, touches one of
 * this object's trigger colliders. The colliders are collected on enable and kept off.
 * OnTriggerEnabled switches them on, and OnTriggerDisabled switches them off. The m_Enabled flag
 * also gates the physics callbacks.
 */
using Dalmelix.Vehicles;
using System.Collections.Generic;
using System.Linq;
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [RequireComponent(typeof(BoxCollider))]
    [AddComponentMenu("Quest Conditions/Player Reached Collider")]
    public class PlayerReachedConditionTrigger : BaseQuestConditionTrigger
    {
        private bool m_Enabled;
        private List<Collider> m_Colliders;

        /// <summary>
        /// Collects trigger colliders on this object and its active children. Non-trigger colliders
        /// are left untouched.
        /// </summary>
        protected override void OnEnable()
        {
            // Collect all trigger colliders and disable them
            m_Colliders = new List<Collider>();
            m_Colliders.AddRange(GetComponentsInChildren<Collider>().Where(x => x.isTrigger));
            foreach (var collider in m_Colliders)
                collider.enabled = false;
        }

        protected override void OnDisable()
        {
            if (m_Colliders?.Count > 0)
            {
                foreach (var collider in m_Colliders)
                    collider.enabled = false;
            }
        }
        public override void OnTriggerEnabled()
        {
            m_Enabled = true;
            
            foreach (var collider in m_Colliders)
                collider.enabled = true;
        }

        public override void OnTriggerDisabled()
        {
            m_Enabled = false;
            
            foreach (var collider in m_Colliders)
                collider.enabled = false;
        }

        void OnTriggerEnter(Collider other)
        {
            if (!m_Enabled)
                return;
            
            if (IsValid(other))
                OnPlayerReachedTrigger();
        }
        
        /// <summary>
        /// Stay repeats the check every physics step while something overlaps, so OnConditionMeet
        /// may be called many times.
        /// </summary>
        void OnTriggerStay(Collider other)
        {
            if (!m_Enabled)
                return;
            
            if (IsValid(other))
                OnPlayerReachedTrigger();
        }

        /// <summary>
        /// A collider is valid if its own GameObject has a Player, or if the vehicle found through
        /// TryGetComponentInFirstParent is possessed.
        /// </summary>
        bool IsValid(Collider other)
        {
            return other.TryGetComponent(out PolymindGames.Player _) ||
                   (other.gameObject.TryGetComponentInFirstParent(out IDriveableVehicle vehicle) && vehicle.IsPossessed);
        }

        void OnPlayerReachedTrigger() => OnConditionMeet();
    }
}
