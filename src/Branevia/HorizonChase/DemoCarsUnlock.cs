/*
 * Keeps a list of car id strings in a ScriptableObject asset; the component that references it
 * destroys itself as soon as it wakes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Branevia.HorizonChase
{
    public class DemoCarsUnlock : MonoBehaviour
    {
        public DemoCarsUnlockData UnlockData;
        private void Awake()
        {
            Destroy( this );
        }
        private System.Collections.IEnumerator Start()
        {
            yield break;
        }
    }

    [CreateAssetMenu]
    public class DemoCarsUnlockData : ScriptableObject
    {
        public List<string> CarsToUnlockList = new List<string>();
    }
}
