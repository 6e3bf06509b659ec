/*
 * Publishes this object's MeshFilter in a static field on Awake; a later instance overwrites it.
 */
using UnityEngine;

public class GlobeReference : MonoBehaviour
{
    public static MeshFilter GlobeRenderer;
    void Awake()
    {
        GlobeRenderer = GetComponent<MeshFilter>();
    }
}
