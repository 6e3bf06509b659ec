using UnityEngine;

/// <summary>
/// Empty MonoBehaviour with no behaviour.
/// </summary>
public class PersistenceProviderSwitch : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
