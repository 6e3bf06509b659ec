using UnityEngine;

public class LookAtTarget : MonoBehaviour {
    public Transform target;

    void Update() {
        // Does nothing until a target is assigned.
        if (target != null) {
            transform.LookAt(target);
        }
    }
}
