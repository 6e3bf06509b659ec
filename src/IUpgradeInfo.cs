using UnityEngine;

/// <summary>
/// Empty MonoBehaviour despite the interface-style name.
/// </summary>
public class IUpgradeInfo : MonoBehaviour {

	// Use this for initialization
	void Start () {

	}

	// Update is called once per frame
	void Update () {

	}
}
