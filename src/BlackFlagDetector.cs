/*
 * Empty component; its Start has no body, so attaching it changes nothing.
 */
using UnityEngine;
public class BlackFlagDetector : MonoBehaviour 
{
    void Start()
    {
    }
}
