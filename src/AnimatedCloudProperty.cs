/*
 * Copies inspector values onto one of the target renderer's materials, writing each shader
 * property only when its value has changed. RefreshFloatParameters runs from Awake. It finds the
 * renderer, copies the material's two current colors into the public fields and their caches, and
 * turns each configured property name into a shader ID. Update then compares each public field
 * with its cached copy and sends changed values through SetColor or SetFloat. It writes to
 * sharedMaterials in edit mode as well, so changes land on the material every renderer using it
 * shares.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimatedCloudProperty : MonoBehaviour
{ 
    public Renderer TargetRenderer;

    public Color Bright_Color;
    /// <summary>
    /// Holds the last bright color read or written; Update compares Bright_Color against it to
    /// detect edits.
    /// </summary>
    private Color m_lastHorizon_Color;
    public Color Dark_Color;
    private Color m_lastSky_Color;
    private Color m_lastSun_Color;
    private string BrightParameterName = "_BrightColor";
    private string DarkParameterName = "_DarkColor";

    private int m_colorId1;
    private int m_colorId2;
    private int m_colorId3;
    private int MaterialIndex;

    private bool m_animateColor;



    private bool m_hasMainTex;


    public string FloatParameterName1;
    public float FloatValue1;
    /// <summary>
    /// Starts at 0, so a FloatValue1 of 0 is not written on the first frame, while 0.5 differs from
    /// 0 and is written once.
    /// </summary>
    private float m_lastFloatValue1;
    private int m_floatId1;

    public string FloatParameterName2;
    public float FloatValue2;
    private float m_lastFloatValue2;
    private int m_floatId2;

    public string FloatParameterName3;
    public float FloatValue3;
    private float m_lastFloatValue3;
    private int m_floatId3;

    public string FloatParameterName4;
    public float FloatValue4;
    private float m_lastFloatValue4;
    private int m_floatId4;

    void Awake()
    {
        RefreshFloatParameters();
    }

    public void RefreshFloatParameters()
    {
        if (TargetRenderer == null)
        {
            TargetRenderer = GetComponent<Renderer>();
        }
        m_colorId1 = Shader.PropertyToID(BrightParameterName);
        if (m_material.HasProperty(m_colorId1))
        {
            // Reading the color into both the field and the cache makes the next Update see no
            // change, so the material's own value is kept.
            Bright_Color = m_lastHorizon_Color = m_material.GetColor(m_colorId1);
            m_animateColor = true;
        }else
        {
            m_animateColor = false;
        }

        m_colorId2 = Shader.PropertyToID(DarkParameterName);
        if (m_material.HasProperty(m_colorId2))
        {
            Dark_Color = m_lastSky_Color = m_material.GetColor(m_colorId2);
            m_animateColor = true;
        }else
        {
            m_animateColor = false;
        }

        m_floatId1 = Shader.PropertyToID(FloatParameterName1);

        m_floatId2 = Shader.PropertyToID(FloatParameterName2);

        m_floatId3 = Shader.PropertyToID(FloatParameterName3);

        m_floatId4 = Shader.PropertyToID(FloatParameterName4);
    }

    /// <summary>
    /// Read from the renderer's shared materials on each access, so writes go to the shared
    /// material.
    /// </summary>
    Material m_material
    {
        get
        {
            return TargetRenderer.sharedMaterials[MaterialIndex];
        }
    }

    void Update()
    {
        // The cache is updated even when the flag stops the write.
        if (m_lastHorizon_Color != Bright_Color)
        {
            m_lastHorizon_Color = Bright_Color;
            if (m_animateColor)
                m_material.SetColor(m_colorId1, Bright_Color);
        }
       
        if (m_lastSky_Color != Dark_Color)
        {
            m_lastSky_Color = Dark_Color;
            if (m_animateColor)
                m_material.SetColor(m_colorId2, Dark_Color);
        }

        if (m_lastFloatValue1 != FloatValue1)
        {
            m_lastFloatValue1 = FloatValue1;
            // Skips empty or mistyped names: the value is cached, but nothing is written.
            if (m_material.HasProperty(m_floatId1))
            {
                m_material.SetFloat(m_floatId1, FloatValue1);
            }
        }

        if (m_lastFloatValue2 != FloatValue2)
        {
            m_lastFloatValue2 = FloatValue2;
            if (m_material.HasProperty(m_floatId2))
            {
                m_material.SetFloat(m_floatId2, FloatValue2);
            }
        }

        if (m_lastFloatValue3 != FloatValue3)
        {
            m_lastFloatValue3 = FloatValue3;
            if (m_material.HasProperty(m_floatId3))
            {
                m_material.SetFloat(m_floatId3, FloatValue3);
            }
        }

        if (m_lastFloatValue4 != FloatValue4)
        {
            m_lastFloatValue4 = FloatValue4;
            if (m_material.HasProperty(m_floatId4))
            {
                m_material.SetFloat(m_floatId4, FloatValue4);
            }
        }
    }
}
