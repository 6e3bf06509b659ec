using UnityEngine;
using Branevia.Pattern.Singleton;

/// <summary>
/// Singleton component with no members of its own.
/// </summary>
public class SwitchNetworkStateController : SingletonBehaviour<SwitchNetworkStateController> { }
