/*
 * Declares an empty component with no fields or behaviour.
 */
using Branevia.HorizonChase.Model;
using UnityEngine;

public class DisplaySwitchControlChange : MonoBehaviour
{
     

}
