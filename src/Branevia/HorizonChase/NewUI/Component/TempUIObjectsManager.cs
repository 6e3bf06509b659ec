/*
 * Holds UI objects registered through AddToList and destroys each of them when this component is
 * disabled, so they live only while it stays enabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Component
{
    public class TempUIObjectsManager : MonoBehaviour
    {
        private readonly List<GameObject> _tempList = new List<GameObject>();

        private void OnDisable()
        {
            for (var i = 0; i < _tempList.Count; i++)
            {
                GameObject temp = _tempList[i];
                Destroy(temp);
            }
        }

        public void AddToList(GameObject obj)
        {
            _tempList.Add(obj);
        }
    }
}
