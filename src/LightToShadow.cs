using UnityEngine;

/// <summary>
/// A light's shadow drawn with ShadowMaterial; the environment swaps in its own copy of the
/// material.
/// </summary>
public class LightToShadow : MonoBehaviour
{
    public Material ShadowMaterial;
}
