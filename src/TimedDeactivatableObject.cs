/*
 * Deactivates its GameObject after a delay in scaled seconds, using a coroutine on this component;
 * each call starts another independent timer.
 */
using System.Collections;
using UnityEngine;

public class TimedDeactivatableObject : MonoBehaviour {

    public void DeactivateAfterTime(float p_duration) {
        StartCoroutine(SetActiveAfterCoroutine(p_duration));
    }

    private IEnumerator SetActiveAfterCoroutine(float p_duration) {
        yield return new WaitForSeconds(p_duration);
        gameObject.SetActive(false);
    }
}
