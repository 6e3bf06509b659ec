/*
 * On PropReactivated, waits 0.1 seconds, then points the transform's forward axis at world back.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AlwaysFacesBack : MonoBehaviour
{

    private void PropReactivated()
    {
        Invoke("SetOrientation", 0.1f);
    }

    private void SetOrientation()
    {
        transform.forward = Vector3.back;
    }
}
