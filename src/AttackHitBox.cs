/*
 * Deals its damage once per swing to each HealthController whose collider enters its trigger: a
 * set of those already hit makes repeat contacts within a swing do nothing, until Initialize
 * empties it for the next swing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GlobalGameJam2019
{
    public class AttackHitBox : MonoBehaviour
    {
        [SerializeField] private int damage;

        private readonly HashSet<HealthController> hitThisSwing = new HashSet<HealthController>();

        public BoxCollider2D BoxCollider2D => GetComponent<BoxCollider2D>();

        /// <summary>
        /// Starts a swing: forgets whom the previous one hit.
        /// </summary>
        public void Initialize()
        {
            hitThisSwing.Clear();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            var healthController = other.GetComponent<HealthController>();
            if (healthController != null && hitThisSwing.Add(healthController))
            {
                healthController.Damage(damage);
            }
        }
    }
}
