/*
 * Applies four ambient and fog values to the global RenderSettings each frame, in edit mode too,
 * writing a setting only when its field differs from the cached copy.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimatedRenderSettings : MonoBehaviour
{
    public Color AmbientLight;
    private Color m_cachedAmbientLight;

    public Color FogColor;
    private Color m_cachedFogColor;

    public float FogStartDistance;
    private float m_cachedStartDistance;

    public float FogEndDistance;
    private float m_cachedEndDistance;

    /// <summary>
    /// Because the starting values are cached, RenderSettings is not written until a field changes
    /// after Awake.
    /// </summary>
    void Awake()
    {
        m_cachedAmbientLight = AmbientLight;
        m_cachedFogColor = FogColor;
        m_cachedStartDistance = FogStartDistance;
        m_cachedEndDistance = FogEndDistance;
    }

	// Update is called once per frame
	void Update ()
    {
        SetRenderSettings();
	}

    /// <summary>
    /// Public, so it can be called directly to apply changes without waiting for Update.
    /// </summary>
    public void SetRenderSettings()
    {
        if (AmbientLight != m_cachedAmbientLight)
        {
            RenderSettings.ambientLight = AmbientLight;
            m_cachedAmbientLight = AmbientLight;
        }

        if (FogColor != m_cachedFogColor)
        {
            RenderSettings.fogColor = FogColor;
            m_cachedFogColor = FogColor;
        }

        if (FogStartDistance != m_cachedStartDistance)
        {
            RenderSettings.fogStartDistance = FogStartDistance;
            m_cachedStartDistance = FogStartDistance;
        }

        if (FogEndDistance != m_cachedEndDistance)
        {
            RenderSettings.fogEndDistance = FogEndDistance;
            m_cachedEndDistance = FogEndDistance;
        }
    }
}
