/*
 * Gives this object its own copy of _Original, assigned to the MeshFilter, with the main UVs
 * scaled by 0.2 and offset by the wheel tile values. This runs in edit mode as well as play mode.
 * Each enable rebuilds the copy and destroys the previous one.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetBlockMaterial : MonoBehaviour
{
    public Mesh _Original;
    MeshFilter _filter;
    Mesh _playing;
    public float _WheelTileX = -0.0025f;
    public float _WheelTileY = 0.8025f;
    void OnEnable()
    {
        Set();
    }
    void Set()
    {
        if (_filter == null)
        {
            _filter = GetComponent<MeshFilter>();
        }
        if (_filter == null)
        {
            return;
        }
        // set the block mesh
        if (_Original == null)
        {
            return;
        }
        Shader.DisableKeyword("INSTANCED_WHEELS");
        // destroy mesh if needed
        if (_playing != null)
        {
            // Detaches the mesh before destroying it; edit mode needs DestroyImmediate because
            // Destroy is only allowed while playing.
            _filter.sharedMesh = null;
            if (Application.isPlaying)
            {
                Destroy(_playing);
            }
            else
            {
                DestroyImmediate(_playing);
            }
        }
        // set the mesh
        _playing = new Mesh();
        // Vertices are assigned before triangles because Unity checks triangle indices against the
        // vertex count.
        _playing.vertices = _Original.vertices;
        _playing.triangles = _Original.triangles;
        _playing.normals = _Original.normals;
        _playing.uv2 = _Original.uv2;
        _playing.tangents = _Original.tangents;
        // DontSave keeps the generated mesh out of saved scenes.
        _playing.hideFlags = HideFlags.DontSave;
        Vector2[] uvs = _Original.uv;
        for (int i = 0; i < uvs.Length; i++)
        {
            // Example: uv (0.5, 0.5) becomes (0.1, 0.1) + (-0.0025, 0.8025) = (0.0975, 0.9025).
            uvs[i] = uvs[i] * 0.2f + new Vector2(_WheelTileX, _WheelTileY);
        }
        _playing.uv = uvs;
        _filter.sharedMesh = _playing;
    }
}
