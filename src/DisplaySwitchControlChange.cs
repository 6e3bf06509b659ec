using Branevia.HorizonChase.Model;
using Branevia.UI.Base;
using UnityEngine;

/// <summary>
/// Component with no members.
/// </summary>
public class DisplaySwitchControlChange : MonoBehaviour
{
     

}
