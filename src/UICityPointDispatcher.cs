/*
 * Holds a visibility value from 0 to 1, read each frame by UICityPointListener components on this
 * object or below it.
 */
using UnityEngine;

public class UICityPointDispatcher : MonoBehaviour {
    [Range(0f,1f)]
    public float visibility = 0f;
}
