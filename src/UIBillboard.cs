/*
 * Each frame turns this object to face the same way as billboardCamera, using the camera's up
 * vector; invertZ points its forward axis toward the camera instead.
 */
using UnityEngine;

public class UIBillboard : MonoBehaviour {
	public Camera billboardCamera;
	public bool invertZ = false;

	void Update ()
	{
		if(invertZ)
		{
			transform.LookAt(transform.position + billboardCamera.transform.rotation * Vector3.back, billboardCamera.transform.rotation * Vector3.up);
		}
		else
		{
			transform.LookAt(transform.position + billboardCamera.transform.rotation * Vector3.forward, billboardCamera.transform.rotation * Vector3.up);
		}
	}
}
