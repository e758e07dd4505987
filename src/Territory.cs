/*
 * Holds a territory's manager, the spot where it is marked and its owning Animal, which TakeBy
 * replaces with whatever value it is given.
 */
using GlobalGameJam2019.Manager;
using UnityEngine;

namespace GlobalGameJam2019
{
    public class Territory : MonoBehaviour
    {
        [SerializeField] private TerritoryManager territoryManager;
        [SerializeField] private Transform markSpot;
        [SerializeField] private Animal ownBy;

        public TerritoryManager TerritoryManager => territoryManager;

        public Transform MarkSpot => markSpot;

        public Animal OwnBy => ownBy;

        public void TakeBy(Animal animal)
        {
            ownBy = animal;
        }
    }
}
