/*
 * Activates its own GameObject when PreLoad is called through IPreLoad.
 */
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Component
{
	public class ActivateViewOnStart : MonoBehaviour, IPreLoad
	{
		public ActivateViewOnStart() {}

		public void PreLoad ()
		{
			gameObject.SetActive(true);
		}
    }
}
