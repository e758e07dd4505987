using System;
using UnityEngine;

namespace GlobalGameJam2019
{
    public class ThreatDetection : MonoBehaviour
    {
        [SerializeField] private string[] threatTags;

        public event Action<Transform> OnDetected;
        public event Action<Transform> OnLoose;

        /// <summary>
        /// Read through GetComponent so that it also works in the editor, where Awake has not run.
        /// </summary>
        public Bounds Bounds => GetComponent<BoxCollider2D>().bounds;

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (IsThreat(other))
            {
                OnDetected?.Invoke(other.transform);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (IsThreat(other))
            {
                OnLoose?.Invoke(other.transform);
            }
        }

        private bool IsThreat(Collider2D other) => Array.Exists(threatTags, other.CompareTag);
    }
}
