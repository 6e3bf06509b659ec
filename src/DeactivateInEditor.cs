/*
 * Deactivates its GameObject on Awake when running in the Unity editor and leaves it active in
 * builds.
 */
using UnityEngine;

public class DeactivateInEditor : MonoBehaviour
{
	private void Awake ()
	{
		gameObject.SetActive(!Application.isEditor);
	}
}
