/*
 * Draws a Mesh with one material, texture and color straight through a CanvasRenderer, optionally
 * clipped by a parent RectMask2D, and also runs in edit mode. Initialize binds everything, and
 * InternalUpdate then pushes only color or clipping changes. OnDisable clears the renderer, and
 * OnEnable forces a fresh bind.
 */
using JetBrains.Annotations;

using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(CanvasRenderer))]
[ExecuteInEditMode]
public class UISetMesh : UIBehaviour
{
  public Mesh m_mesh;
  public Material m_material;
  public Texture m_Texture;
  public Color m_Color;
  private UnityEngine.UI.RectMask2D m_RectMask2D;
  public bool useRectClipping;
  public bool instantiateMaterial;
  private Rect m_Rect;
  private CanvasRenderer _RenderComponent;
  private bool _isInitialized;
  private bool _firstTime;
  private Color _lastColor;
  private bool _lastRectClipping;

  public Material TargetMaterial { get; private set; }

  private bool _isFirstRun = true;

  public bool Initialize(bool force = false)
  {
    // If already bound and not forced, there is nothing to redo.
    if (_RenderComponent != null && !force) return true;

    // A missing or empty mesh leaves the component unbound, and callers then skip InternalUpdate.
    if (m_mesh == null || m_mesh.vertexCount == 0) return false;
    
    if (TargetMaterial == null)
    {
      // The material is created once and kept across forced rebinds, so a later change to
      // m_material is not picked up here.
      TargetMaterial = instantiateMaterial ? Instantiate(m_material) : m_material;
    }

    _RenderComponent = GetComponent<CanvasRenderer>();
    _RenderComponent.SetMesh(m_mesh);
    _RenderComponent.materialCount = 1;
    _RenderComponent.SetMaterial(TargetMaterial, m_Texture);
    _RenderComponent.SetColor(m_Color);
    m_RectMask2D = GetComponentInParent<UnityEngine.UI.RectMask2D>();

    return _RenderComponent != null;
  }
  public void InternalUpdate()
  {
    if (_firstTime || _lastColor != m_Color)
    {
      _RenderComponent.SetColor(m_Color);
    }

    if (m_RectMask2D != null)
    {
      // _lastRectClipping starts false, so a component set to clip switches clipping on the first
      // time it runs under a mask.
      if (_firstTime || _lastRectClipping != useRectClipping)
      {
        if (useRectClipping)
        {
          // The mask's canvas rect is read only at the moment clipping is switched on.
          _RenderComponent.EnableRectClipping(m_RectMask2D.canvasRect);
        }
        else
        {
          _RenderComponent.DisableRectClipping();
        }
      }
    }

    // With no mask above, clipping is turned back off and the flag cleared.
    if (m_RectMask2D == null && useRectClipping)
    {
      useRectClipping = false;
      _RenderComponent.DisableRectClipping();
    }

    _lastColor = m_Color;
    _lastRectClipping = useRectClipping;
    _firstTime = false;
  }

  protected override void OnEnable()
  {
    base.OnEnable();

    if (!Initialize(true))
    {
      return;
    }

    InternalUpdate();
  }

  protected override void OnDisable()
  {
    base.OnDisable();
    if (_RenderComponent != null)
    {
      _RenderComponent.Clear();
    }
  }

  [UsedImplicitly]
  private void LateUpdate()
  {
    // The first run forces a full bind. If the mesh is missing, _isFirstRun stays true and later
    // frames retry the forced bind.
    if (!Initialize(_isFirstRun))
    {
      return;
    }

    _isFirstRun = false;
    InternalUpdate();
  }
}
