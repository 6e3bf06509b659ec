/*
 * Spins its object about the Y axis at rot degrees per second, independent of frame rate.
 */
using UnityEngine;

public class JustRotate : MonoBehaviour {
	public float rot;

	void Update () 
	{
		this.transform.Rotate(new Vector3(0, rot * Time.deltaTime, 0));
	}
}
