/*
 * When PreLoad is called, waits 0.3 seconds, then switches on TargetParent and every direct child
 * of Target whose name contains "Clone", and later switches them all off again. The clone list is
 * gathered once, before anything is activated, so children added during the waits are not touched.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Branevia.HorizonChase
{
    public class CarSelectionPrewarmer : MonoBehaviour, IPreLoad
    {
        public GameObject TargetParent;
        public GameObject Target;

        public void PreLoad()
        {
            StartCoroutine(InternalPreload());
        }

        private IEnumerator InternalPreload()
        {
            yield return new WaitForSeconds(0.3f);
            var clones = new List<Transform>();
            foreach (Transform transform in Target.transform)
            {
                if (transform.name.Contains("Clone"))
                {
                    clones.Add(transform);
                }
            }
            TargetParent.SetActive(true);
            foreach (var transform in clones)
            {
                transform.gameObject.SetActive(true);
            }
            // Two end-of-frame waits keep the objects active through two rendered frames.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            foreach (var transform in clones)
            {
                transform.gameObject.SetActive(false);
            }

            TargetParent.SetActive(false);
        }
    }
}
