/*
 * Gives this object's renderer or UI graphic a cloned material and writes SourceTransform's anchor
 * rectangle into that clone's _MaskPosition vector. Clones live in a static list shared by every
 * instance, keyed by reference transform and material, so objects sharing both reuse one clone.
 * Reset swaps in the clone and refreshes the masks. LateUpdate reruns Reset whenever other code
 * replaces the material.
 */
using System.Collections.Generic;

using UnityEngine;

public class UICopyAnchorsToMask : MonoBehaviour
{
  public RectTransform SourceTransform;
  private static readonly List<MaterialEntry> _entries = new List<MaterialEntry>();

  private Material _renderMaterial;
  private Material _graphicMaterial;

  private struct MaterialEntry
  {
    public RectTransform Reference;
    public Material OriginalMaterial;
    public Material MaterialInstance;
    public int LastUpdated;
  }

  private MaterialEntry GetEntry(RectTransform reference, Material material)
  {
    for (int i = 0; i < _entries.Count; i++)
    {
      // Matching the clone as well as the original lets Reset run again on an object already using
      // the clone, without cloning it a second time.
      if (_entries[i].Reference == reference &&
          (_entries[i].OriginalMaterial == material || _entries[i].MaterialInstance == material))
      {
        return _entries[i];
      }
    }

    MaterialEntry e = new MaterialEntry
    {
      Reference = reference,
      OriginalMaterial = material,
      MaterialInstance = Instantiate(material)
    };
    _entries.Add(e);
    return e;
  }

  private void OnEnable()
  {
    Reset();
  }

  private void Reset()
  {
    Renderer c = GetComponent<Renderer>();
    UnityEngine.UI.Graphic u = GetComponent<UnityEngine.UI.Graphic>();

    if (c != null)
    {
      c.sharedMaterial = GetEntry(SourceTransform, c.sharedMaterial).MaterialInstance;
      _renderMaterial = c.sharedMaterial;
    }

    if (u != null)
    {
      u.material = GetEntry(SourceTransform, u.material).MaterialInstance;
      _graphicMaterial = u.material;
    }

    UpdateMask();
  }

  private void LateUpdate()
  {
    Renderer c = GetComponent<Renderer>();
    UnityEngine.UI.Graphic u = GetComponent<UnityEngine.UI.Graphic>();

    if ((c != null && c.sharedMaterial != _renderMaterial) || (u != null && u.material != _graphicMaterial))
    {
      Reset();
    }
  }

  public void UpdateMask()
  {
    for (int i = 0; i < _entries.Count; i++)
    {
      if (_entries[i].Reference == null)
      {
        // Entries whose reference was destroyed are dropped. Decrementing i rechecks the element
        // that shifted into this slot.
        _entries.RemoveAt(i--);
        continue;
      }

      RectTransform rt = _entries[i].Reference;
      Material mat = _entries[i].MaterialInstance;
      // Packs the minimum and the size for each axis: anchors min (0.25, 0.1) and max (0.75, 0.9)
      // give (0.25, 0.5, 0.1, 0.8). Every cached clone is updated, not only this object's.
      mat.SetVector("_MaskPosition", new Vector4(
        rt.anchorMin.x,
        rt.anchorMax.x - rt.anchorMin.x,
        rt.anchorMin.y,
        rt.anchorMax.y - rt.anchorMin.y));
    }
  }
}
