using System;
using Gamelogic.Extensions;
using UnityEngine;

namespace GlobalGameJam2019
{
    public class HealthController : MonoBehaviour
    {
        [SerializeField, Positive] private int maxHealth;

        public event Action OnDamage;
        public event Action OnDefeated;

        public int Health { get; private set; }

        private void Awake()
        {
            Health = maxHealth;
        }

        /// <summary>
        /// Raises OnDamage on every hit, the last one included, then OnDefeated on the hit that
        /// empties the health. An empty health takes no more hits.
        /// </summary>
        public void Damage(int amount)
        {
            if (Health <= 0)
            {
                return;
            }

            Health = Math.Max(0, Health - amount);
            OnDamage?.Invoke();
            if (Health == 0)
            {
                OnDefeated?.Invoke();
            }
        }
    }
}
