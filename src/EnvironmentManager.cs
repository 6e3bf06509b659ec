/*
 * Drives a scene's environment visuals by writing day, night and alpha textures onto the
 * background material, sun and cloud textures onto the sky and cloud materials, and snow textures
 * onto the snow meshes, and by reading them back. On Awake it clones two shadow materials and
 * swaps every child renderer's and LightToShadow's material of the same name for those clones.
 * Setting an animation clip rebuilds the Animation component with its old settings and plays the
 * clip. Weather start and stop calls add and subtract configured amounts on two accumulated
 * values, so each start must be paired with its stop to return to the baseline.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnvironmentManager : MonoBehaviour, IWeatherEventHandler
{
    [SerializeField]
    private MeshRenderer m_backgroundMesh;

    [SerializeField]
    private MeshRenderer m_SkyMesh;

    [SerializeField]
    private MeshRenderer m_CloudMesh;

    [SerializeField]
    private MeshRenderer[] m_snowMeshs;

    [SerializeField]
    private UISetMesh snowSetMesh;

    [SerializeField]
    private GameObject m_defaultSign;

    [SerializeField]
    private GameObject m_defaultFinishLine;

    [SerializeField]
    private Texture m_defaultDayTexture;

    [SerializeField]
    private Texture m_defaultNightTexture;

    [SerializeField]
    private Texture m_defaultAlphaTexture;

    [SerializeField]
    private Texture m_defaultDayTextureSmall;

    [SerializeField]
    private Texture m_defaultNightTextureSmall;

    [SerializeField]
    private Texture m_defaultAlphaTextureSmall;

    [SerializeField]
    private AnimationClip m_defaultEnvironmentAnimation;

    [SerializeField]
    private Material _defaultShadowMaterial;

    [SerializeField]
    private Material _defaultShadowParticleMaterial;

    private Animation m_animation;

    /// <summary>
    /// Reused buffer for the renderer search, cleared on every OverrideShadowMaterials call so
    /// results from an earlier root do not carry over.
    /// </summary>
    private readonly List<Renderer> _renderers = new List<Renderer>();
    public AnimationClip CurrentAnimationClip { get; private set; }

    /// <summary>
    /// Starts at 1 in Awake and grows by a configured amount for each active rain or snow; for
    /// example, with a rain amount of 0.5, StartRain gives 1.5 and StopRain brings it back to 1.0.
    /// </summary>
    public float WeatherCurveFactor { get; private set; }

    public float WeatherInputFilter { get; private set; }

    public Material ShadowMaterial { get; private set; }

    public Material ShadowParticleMaterial { get; private set; }

    private void Awake()
    {
        WeatherCurveFactor = 1.0f;
        WeatherInputFilter = 0.0f;
        // Unity's Instantiate appends "(Clone)" to the copy's name, so the next two lines restore
        // the original names; OverrideShadowMaterial matches by name and would otherwise miss both
        // the originals and the clones.
        ShadowMaterial = Instantiate(_defaultShadowMaterial);
        ShadowParticleMaterial = Instantiate(_defaultShadowParticleMaterial);
        ShadowMaterial.name = _defaultShadowMaterial.name;
        ShadowParticleMaterial.name = _defaultShadowParticleMaterial.name;
        // Must run after both clones exist, because OverrideShadowMaterial reads their names.
        OverrideShadowMaterials(gameObject);
        foreach (var lt in GetComponentsInChildren<LightToShadow>())
        {
            // LightToShadow keeps its own material reference outside the renderers, so it is
            // swapped separately.
            lt.ShadowMaterial = OverrideShadowMaterial(lt.ShadowMaterial);
        }
    }

    /// <summary>
    /// Returns the matching clone when the name equals either shadow material's name, and otherwise
    /// returns the input unchanged; null passes through. A clone matches itself, so calling this
    /// again on already swapped materials changes nothing.
    /// </summary>
    public Material OverrideShadowMaterial(Material material)
    {
        Material m;
        if (material == null)
        {
            return null;
        }
        if (material.name == ShadowMaterial.name)
        {
            return ShadowMaterial;
        }
        m = material.name != ShadowParticleMaterial.name ? material : ShadowParticleMaterial;
        return m;
    }

    public void OverrideShadowMaterials(GameObject root)
    {
        _renderers.Clear();
        // The true argument includes inactive children, so hidden objects also get the cloned
        // materials.
        root.GetComponentsInChildren<Renderer>(true, _renderers);
        foreach (var r in _renderers)
        {
            var materials = r.sharedMaterials;
            for (var i = 0; i < materials.Length; i++)
            {
                materials[i] = OverrideShadowMaterial(materials[i]);
            }
            // The edited array is assigned back because changing elements of the array read from
            // sharedMaterials alone does not update the renderer.
            r.sharedMaterials = materials;
        }
    }

    private void Start()
    {
        // Initialize is only hooked when the application singleton exists; without it, this method
        // does not start the animation.
        if (RRApplication.Instance != null)
        {
            RRApplication.Instance.onInitializationComplete += Initialize;
        }
    }

    private void Initialize()
    {
        this.GetComponent<Animation>().Play();
    }

    internal void Clear()
    {
        // With all three null, the night slot also becomes null, because its fallback is the null
        // main texture.
        SetBackground(null, null, null);
        SetSun(null);
        SetClouds(null);
        // SetAnimation returns early on null, so the current clip and component stay as they are.
        SetAnimation(null);
    }

    /// <summary>
    /// Writes to the shared material, so every renderer using it changes. A null secondary texture
    /// makes night reuse the main texture.
    /// </summary>
    internal void SetBackground(Texture p_mainTex, Texture p_secondaryTex, Texture p_alphaTex)
    {
        m_backgroundMesh.sharedMaterial.SetTexture("_DayTex", p_mainTex);
        m_backgroundMesh.sharedMaterial.SetTexture("_AlphaTex", p_alphaTex);
        m_backgroundMesh.sharedMaterial.SetTexture("_NightTex", p_secondaryTex != null ? p_secondaryTex : p_mainTex);
    }

    internal void SetDay(Texture p_mainTex)
    {
        m_backgroundMesh.sharedMaterial.SetTexture("_DayTex", p_mainTex);
    }

    internal void SetNight(Texture p_secondaryTex)
    {
        // The fallback reads the day texture currently on the material, so calling SetDay first
        // matters when the night texture is null.
        m_backgroundMesh.sharedMaterial.SetTexture("_NightTex", p_secondaryTex != null ? p_secondaryTex : GetDayTexture());
    }

    internal void SetAlpha(Texture p_alphaTex)
    {
        m_backgroundMesh.sharedMaterial.SetTexture("_AlphaTex", p_alphaTex);
    }

    public void SetSun(Texture p_texture)
    {
        m_SkyMesh.sharedMaterial.SetTexture("_SunTex", p_texture);
    }

    public void SetClouds(Texture p_texture)
    {
        m_CloudMesh.sharedMaterial.SetTexture("_CloudTex", p_texture);
    }

    public void SetSnow(Texture p_texture)
    {
        for (int i = 0; i < m_snowMeshs.Length; i++)
        {
            // Uses material rather than sharedMaterial, which in Unity gives each snow renderer
            // its own material instance.
            m_snowMeshs[i].material.SetTexture("_MainTex", p_texture);
        }

        // The UI snow mesh is optional and is skipped when unassigned.
        if (snowSetMesh != null)
        {
            snowSetMesh.m_material.SetTexture("_MainTex", p_texture);
        }
    }

    internal Texture GetDayTexture()
    {
        return GetTexture("_DayTex");
    }

    internal Texture GetNightTexture()
    {
        Texture p_mainTex = GetTexture("_NightTex");
        // Mirrors the fallback used when setting textures: a missing night texture reads as the
        // day texture.
        return ((p_mainTex != null) ? p_mainTex : GetDayTexture());
    }

    internal Texture GetAlphaTexture()
    {
        return GetTexture("_AlphaTex");
    }

    internal Texture GetSunTexture()
    {
        return m_SkyMesh.sharedMaterial.GetTexture("_SunTex");
    }

    internal Texture GetCloudTexture()
    {
        return m_CloudMesh.sharedMaterial.GetTexture("_CloudTex");
    }

    private Texture GetTexture(string p_id)
    {
        return m_backgroundMesh.sharedMaterial.GetTexture(p_id);
    }

    /// <summary>
    /// Only replaces the values the default getters return and does not apply the textures to any
    /// material; the small textures are left as they are. The clip is applied at once, and a null
    /// clip is ignored.
    /// </summary>
    public void OverrideData(Texture day, Texture night, Texture alpha, AnimationClip environmentAnimation)
    {
        m_defaultDayTexture = day;
        m_defaultNightTexture = night;
        m_defaultAlphaTexture = alpha;
        SetAnimation(environmentAnimation);
    }

    internal void SetAnimation(AnimationClip p_animation)
    {
        if (p_animation == null)
        {
            return;
        }

        Animation animationComponent = GetComponent<Animation>();
        // Only an existing Animation component is rebuilt; without one nothing happens and
        // CurrentAnimationClip keeps its old value.
        if (GetComponent<Animation>() != null)
        {
            // The settings are captured before the old component is destroyed so the new component
            // behaves the same.
            AnimationCullingType cullingType = animationComponent.cullingType;
            WrapMode wrapMode = animationComponent.wrapMode;
            bool playAutomatically = animationComponent.playAutomatically;
            bool animatePhysics = animationComponent.animatePhysics;
            CurrentAnimationClip = p_animation;
            // Destroying immediately rather than at frame end means that later GetComponent calls
            // find only the newly added component.
            this.DestroyAnimationComponent();
            animationComponent = this.CreateAnimationComponent(cullingType, wrapMode, playAutomatically, animatePhysics);
            if (p_animation != null)
            {
                animationComponent.AddClip(p_animation, p_animation.name);
                animationComponent.clip = p_animation;
                animationComponent.Play();
            }
        }
    }

    private void DestroyAnimationComponent()
    {
        if (GetComponent<Animation>() == null)
        {
            return;
        }
        DestroyImmediate(GetComponent<Animation>());
    }

    private Animation CreateAnimationComponent(AnimationCullingType p_type, WrapMode p_wrap, bool p_playAutomatically, bool p_animatePhysics)
    {
        Animation animation = gameObject.AddComponent<Animation>();
        animation.cullingType = p_type;
        animation.wrapMode = p_wrap;
        animation.playAutomatically = p_playAutomatically;
        animation.animatePhysics = p_animatePhysics;
        return animation;
    }

    internal AnimationClip GetAnimation()
    {
        // Looks up the component on the first call and reuses that reference afterwards.
        if (m_animation == null)
        {
            m_animation = GetComponent<Animation>();
        }
        return m_animation.clip;
    }

    public GameObject GetDefaultSign()
    {
        return m_defaultSign;
    }

    internal GameObject GetDefaultFinishLine()
    {
        return m_defaultFinishLine;
    }

    public Texture GetDefaultDayTexture()
    {
        return m_defaultDayTexture;
    }

    public Texture GetDefaultNightTexture()
    {
        return m_defaultNightTexture;
    }

    public Texture GetDefaultAlphaTexture()
    {
        return m_defaultAlphaTexture;
    }

    public AnimationClip GetDefaultEnvironmentAnimation()
    {
        return m_defaultEnvironmentAnimation;
    }

    public Texture GetDefaultDayTextureSmall()
    {
        return m_defaultDayTextureSmall;
    }

    public Texture GetDefaultNightTextureSmall()
    {
        return m_defaultNightTextureSmall;
    }

    public Texture GetDefaultAlphaTextureSmall()
    {
        return m_defaultAlphaTextureSmall;
    }

    /// <summary>
    /// Adds the configured rain amounts to both weather values. Nothing changes when no application
    /// instance exists. StopRain subtracts the same amounts.
    /// </summary>
    public void StartRain(float p_transitionDuration)
    {
        if (RRApplication.Instance == null)
        {
            return;
        }
        WeatherCurveFactor += RRApplication.Instance.Configuration.RainAdditionalCurveFactor;
        WeatherInputFilter += RRApplication.Instance.Configuration.InputFilterRainAdditionalDuration;
    }

    public void StopRain(float p_transitionDuration)
    {
        if (RRApplication.Instance == null)
        {
            return;
        }
        WeatherCurveFactor -= RRApplication.Instance.Configuration.RainAdditionalCurveFactor;
        WeatherInputFilter -= RRApplication.Instance.Configuration.InputFilterRainAdditionalDuration;
    }

    /// <summary>
    /// Works the same way as StartRain but uses the snow amounts, so rain and snow stack when both
    /// are active.
    /// </summary>
    public void StartSnow(float p_transitionDuration)
    {
        if (RRApplication.Instance == null)
        {
            return;
        }
        WeatherCurveFactor += RRApplication.Instance.Configuration.SnowAdditionalCurveFactor;
        WeatherInputFilter += RRApplication.Instance.Configuration.InputFilterSnowAdditionalDuration;
    }

    public void StopSnow(float p_transitionDuration)
    {
        if (RRApplication.Instance == null)
        {
            return;
        }
        WeatherCurveFactor -= RRApplication.Instance.Configuration.SnowAdditionalCurveFactor;
        WeatherInputFilter -= RRApplication.Instance.Configuration.InputFilterSnowAdditionalDuration;
    }
}
