using System.Collections.Generic;
using UnityEngine;

namespace GlobalGameJam2019.Manager
{
    public class TerritoryManager : MonoBehaviour
    {
        [SerializeField] private List<Territory> territories;
        [SerializeField] private float neighborDistance;

        /// <summary>
        /// The other territories within neighborDistance of this one, in list order.
        /// </summary>
        public List<Territory> GetNeighbors(Territory territory)
        {
            return territories.FindAll(other => other != territory &&
                (other.transform.position - territory.transform.position).magnitude <= neighborDistance);
        }
    }
}
