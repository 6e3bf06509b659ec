/*
 * Holds a localized text reference and a store key; its Start does nothing.
 */
using UnityEngine;

public class SwitchDemoGoToStore : MonoBehaviour
{
    public TextLocalize localize;

    public string SwitchStoreKey;

    void Start()
    {

    }
}
