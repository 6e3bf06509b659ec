/*
 * Hides its GameObject as soon as Start runs.
 */
using UnityEngine;
public class DeactivateWhenStart : MonoBehaviour {

	void Start ()
    {
        gameObject.SetActive(false);
    }
}
