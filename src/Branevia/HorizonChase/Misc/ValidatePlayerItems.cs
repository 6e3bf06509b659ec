/*
 * Runs PlayerItemValidator.Validate with true once, when this component awakes.
 */
using UnityEngine;

namespace Branevia.HorizonChase.Misc
{
	public class ValidatePlayerItems : MonoBehaviour 
	{
		void Awake()
		{
			PlayerItemValidator.Validate(true);
		}
	}
}
