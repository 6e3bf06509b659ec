/*
 * Declares a singleton behaviour type that adds no members of its own.
 */
using UnityEngine;

public class SwitchNetworkStateController : SingletonBehaviour<SwitchNetworkStateController> { }
