using UnityEngine;

/// <summary>
/// Empty component; it has no effect when attached.
/// </summary>
public class SunRotationController : MonoBehaviour
{
   
    // Use this for initialization
    void Start ()
    {

    }

    // Update is called once per frame
    void Update ()
    {

    }
}
