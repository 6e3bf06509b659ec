/*
 * Pushes changes of the public AnimatedColor field onto one or more UI Graphic components, in edit
 * mode as well as in play mode. Start picks the targets: the inspector array if it has entries,
 * otherwise every Graphic in the children or just this object's own Graphic. It then snapshots
 * each target's starting color. Update does nothing until AnimatedColor differs from the last
 * value applied. When it does differ, Update picks a per-mode function and writes its result to
 * every target: Color replaces the whole color, AlphaSet keeps the original RGB with the animated
 * alpha, and AlphaMultiply scales the original alpha by the animated alpha.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class AnimatedUIGraphicColor : MonoBehaviour
{
    public enum AnimationMode
    {
        Color,
        AlphaSet,
        AlphaMultiply
    }

    public Color AnimatedColor;
    public bool FindInHierarchy;
    public AnimationMode Mode;
    public Graphic[] TargetGraphic;

    private Color[] m_originalColor;
    private Color[] m_newColor;
    private Color m_currentColor;

    private delegate Color ColorComputationMethod(Color targetColor, Color originalColor, Color newColor);

    void Start()
    {
        // Targets are searched for only when none were assigned. The null check below looks at the
        // first entry, which is where a missing own Graphic ends up.
        if (TargetGraphic == null || TargetGraphic.Length <= 0)
        {
            if (FindInHierarchy)
            {
                TargetGraphic = GetComponentsInChildren<Graphic>();
            }
            else
            {
                TargetGraphic = new Graphic[1];
                TargetGraphic[0] = GetComponent<Graphic>();
            }

            if (TargetGraphic == null || TargetGraphic.Length == 0 || TargetGraphic[0] == null)
            {
                Debug.LogWarning("Couldn't find a MaskableGraphic component. Script will be disabled.");
                enabled = false;
                return;
            }
        }
        m_newColor = new Color[TargetGraphic.Length];
        m_originalColor = new Color[TargetGraphic.Length];
        for (int i = 0; i < TargetGraphic.Length; i++)
        {
            // Originals are captured once here, and both alpha modes always derive from them, so
            // changes don't compound. In AlphaMultiply, an original alpha of 0.8 gives 0.4 when
            // animated to 0.5, then 0.2 (not 0.1) when animated to 0.25.
            m_newColor[i] = m_originalColor[i] = TargetGraphic[i].color;
        }
        // Marking the start value as applied means the initial AnimatedColor is never written to
        // the targets; only later changes are.
        m_currentColor = AnimatedColor;
    }

    void Update()
    {
        // Color.Equals compares all four components exactly, so any tiny change triggers a rewrite
        // of every target.
        if (AnimatedColor.Equals(m_currentColor)) return;

        ColorComputationMethod selectedMethod = SelectColorComputationMethod(Mode);
        for (int i = 0; i < TargetGraphic.Length; i++)
        {
            TargetGraphic[i].color = selectedMethod(AnimatedColor, m_originalColor[i], m_newColor[i]);
        }
        m_currentColor = AnimatedColor;
    }

    /// <summary>
    /// The default branch only matters for enum values cast from other integers; it falls back to a
    /// full color replace.
    /// </summary>
    private static ColorComputationMethod SelectColorComputationMethod(AnimationMode p_mode)
    {
        switch (p_mode)
        {
            case AnimationMode.Color:
            {
                return SetColor;
            }
            case AnimationMode.AlphaSet:
            {
                return SetAlpha;
            }
            case AnimationMode.AlphaMultiply:
            {
                return MultiplyAlpha;
            }
            default:
            {
                return SetColor;
            }
        }
    }

    /* Animation Modes handling */
    static Color SetColor(Color targetColor, Color originalColor, Color newColor)
    {
        // Both the original and incoming colors are ignored; the animated color is returned as is,
        // alpha included.
        newColor = targetColor;
        return newColor;
    }

    static Color SetAlpha(Color targetColor, Color originalColor, Color newColor)
    {
        newColor = originalColor;
        // With an original of (1,0,0,0.8) and an animated alpha of 0.3, the result is (1,0,0,0.3),
        // whatever the animated RGB is.
        newColor.a = targetColor.a;
        return newColor;
    }

    static Color MultiplyAlpha(Color targetColor, Color originalColor, Color newColor)
    {
        newColor = originalColor;
        newColor.a = originalColor.a * targetColor.a;
        return newColor;
    }
}
