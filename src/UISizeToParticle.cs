/*
 * Each frame sets the particle system's shape scale x and y to the reference rect's size and keeps
 * z, so emission covers the rect. Runs in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UISizeToParticle : MonoBehaviour
{
  public RectTransform referenceTransform;

  private ParticleSystem m_particleSystem;

  private void Start()
  {
    m_particleSystem = GetComponent<ParticleSystem>();
  }

  private void Update()
  {
    if (isActiveAndEnabled)
    {
      if (referenceTransform != null)
      {
        // ShapeModule is a handle, so assigning scale through it writes straight to the particle
        // system.
        ParticleSystem.ShapeModule shape = m_particleSystem.shape;

        shape.scale = new Vector3(referenceTransform.sizeDelta.x,
          referenceTransform.sizeDelta.y,
          shape.scale.z);
      }
    }
  }
}
