/*
 * Switches the UI to the named State once, after the first frame has ended and then delay more
 * seconds.
 */
using System.Collections;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Component
{
    public class CallUIState : MonoBehaviour
    {
        public string State;
        public float delay;

        private IEnumerator Start()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(delay);
            UIStateManager.ChangeState(State);
        }
    }
}
