/*
 * Relays BlockInput and UnblockInput to the shared DisableInputStateBased instance and holds no
 * state of its own.
 */
using UnityEngine;

namespace Branevia.HorizonChase
{
	public class DisableInputDispatcher : MonoBehaviour
	{
        public void UnblockInput()
        {
            DisableInputStateBased.Instance.UnblockInput();
        }

        public void BlockInput()
        {
            DisableInputStateBased.Instance.BlockInput();
        }
	}
}
