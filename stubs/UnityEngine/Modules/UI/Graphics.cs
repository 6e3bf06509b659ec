// Stand-in for UnityEngine.UI graphics (engine API): Graphic, Image, RawImage, Text, mesh effects and layout components. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector2 uv0, uv1;
        public static UIVertex simpleVert = new UIVertex { color = new Color32(255, 255, 255, 255), normal = Vector3.back, tangent = new Vector4(1f, 0f, 0f, -1f) };
    }
}

namespace UnityEngine.UI
{
    public interface IMeshModifier { void ModifyMesh(VertexHelper verts); }

    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultUI;
        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        private CanvasRenderer m_CanvasRenderer;
        private Coroutine m_Tween;

        public static Material defaultGraphicMaterial { get { if (s_DefaultUI == null) s_DefaultUI = new Material((Shader)null) { name = "Default UI Material" }; return s_DefaultUI; } }
        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
        public virtual Color color { get { return m_Color; } set { if (m_Color != value) { m_Color = value; SetVerticesDirty(); } } }
        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { if (m_Material != value) { m_Material = value; SetMaterialDirty(); } } }
        public virtual Texture mainTexture { get { return null; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null) m_CanvasRenderer = GetComponent<CanvasRenderer>();
                if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                return m_CanvasRenderer;
            }
        }

        // Meshes are not built: there is no canvas rendering.
        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetNativeSize() { }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { CrossFade(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false); }

        /// <summary>Tweens the CanvasRenderer's color each frame, as the engine's tween runner; instant when inactive or duration is 0.</summary>
        private void CrossFade(Color target, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            var cr = canvasRenderer;
            if (!useRGB && !useAlpha) return;
            Color from = cr.GetColor();
            if (!useRGB) { target.r = from.r; target.g = from.g; target.b = from.b; }
            if (!useAlpha) target.a = from.a;
            if (m_Tween != null) StopCoroutine(m_Tween);
            m_Tween = null;
            if (duration <= 0f || !gameObject.activeInHierarchy) { cr.SetColor(target); return; }
            m_Tween = StartCoroutine(Fade(cr, from, target, duration, ignoreTimeScale));
        }

        private IEnumerator Fade(CanvasRenderer cr, Color from, Color to, float duration, bool ignoreTimeScale)
        {
            for (float elapsed = 0f; elapsed < duration;)
            {
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                cr.SetColor(new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t));
                yield return null;
            }
            cr.SetColor(to);
            m_Tween = null;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] private bool m_Maskable = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private bool m_PreserveAspect;
        private Sprite m_OverrideSprite;

        public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite != value) { m_Sprite = value; SetAllDirty(); } } }
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; } set { m_OverrideSprite = value; SetAllDirty(); } }
        public Type type { get { return m_Type; } set { m_Type = value; SetVerticesDirty(); } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        public override Texture mainTexture { get { return overrideSprite != null ? overrideSprite.texture : null; } }
        public float preferredWidth { get { return overrideSprite != null ? overrideSprite.rect.width : 0f; } }
        public float preferredHeight { get { return overrideSprite != null ? overrideSprite.rect.height : 0f; } }

        public override void SetNativeSize()
        {
            var rt = rectTransform;
            // The new size is the sprite's rect in pixels as is. Unity divides it by the sprite's
            // pixels per unit over the canvas's reference pixels per unit, which gives the same
            // size only when the two are equal.
            if (overrideSprite == null || rt == null) return;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(preferredWidth, preferredHeight);
            SetAllDirty();
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture { get { return m_Texture; } set { if (m_Texture != value) { m_Texture = value; SetMaterialDirty(); } } }
        public override Texture mainTexture { get { return m_Texture; } }

        public override void SetNativeSize()
        {
            var rt = rectTransform;
            if (m_Texture == null || rt == null) return;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(Mathf.RoundToInt(m_Texture.width * m_UVRect.width), Mathf.RoundToInt(m_Texture.height * m_UVRect.height));
            SetAllDirty();
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;

        public virtual string text
        {
            get { return m_Text; }
            set { value = value ?? string.Empty; if (m_Text != value) { m_Text = value; SetVerticesDirty(); SetLayoutDirty(); } }
        }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public bool supportRichText { get; set; } = true;
        public float lineSpacing { get; set; } = 1f;

        private string[] Lines() { return (supportRichText ? Regex.Replace(m_Text, "<[^>]*>", "") : m_Text).Split('\n'); }

        /// <summary>Estimate with no font: half the font size per character of the longest line.</summary>
        public virtual float preferredWidth { get { int n = 0; foreach (var l in Lines()) n = Math.Max(n, l.Length); return n * fontSize * 0.5f; } }
        public virtual float preferredHeight { get { return m_Text.Length == 0 ? 0f : Lines().Length * fontSize * lineSpacing; } }
    }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        private Graphic m_Graphic;
        protected Graphic graphic { get { if (m_Graphic == null) m_Graphic = GetComponent<Graphic>(); return m_Graphic; } }
        protected override void OnEnable() { base.OnEnable(); if (graphic != null) graphic.SetVerticesDirty(); }
        protected override void OnDisable() { if (graphic != null) graphic.SetVerticesDirty(); base.OnDisable(); }
        public abstract void ModifyMesh(VertexHelper vh);
    }

    /// <summary>Vertices and triangle indices of a UI mesh.</summary>
    public class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> m_Verts = new List<UIVertex>();
        private readonly List<int> m_Indices = new List<int>();

        public int currentVertCount { get { return m_Verts.Count; } }
        public void Clear() { m_Verts.Clear(); m_Indices.Clear(); }
        public void Dispose() { Clear(); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_Verts[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { m_Verts[i] = vertex; }
        public void AddVert(UIVertex v) { m_Verts.Add(v); }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            var v = UIVertex.simpleVert;
            v.position = position; v.color = color; v.uv0 = uv0;
            m_Verts.Add(v);
        }

        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }

        /// <summary>Appends a stream of triangles, three vertices each.</summary>
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null) return;
            foreach (var v in verts) { m_Indices.Add(m_Verts.Count); m_Verts.Add(v); }
        }

        /// <summary>The mesh as a triangle stream: one vertex per index.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int i in m_Indices) stream.Add(m_Verts[i]);
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
    }

    public class LayoutElement : UIBehaviour
    {
        public virtual bool ignoreLayout { get; set; }
        public virtual float minWidth { get; set; } = -1f;
        public virtual float minHeight { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
    }

    /// <summary>The enabled groups lay out their children at the canvas update (the player loop's, before the cameras render).</summary>
    public abstract class LayoutGroup : UIBehaviour
    {
        private static readonly List<LayoutGroup> s_Enabled = new List<LayoutGroup>();

        protected override void OnEnable() { base.OnEnable(); s_Enabled.Add(this); }
        protected override void OnDisable() { s_Enabled.Remove(this); base.OnDisable(); }

        internal static void LayoutAll()
        {
            foreach (var group in s_Enabled.ToArray()) if (group != null) group.Layout();
        }

        protected abstract void Layout();
    }

    /// <summary>Active children one after the other from the upper left, each by its size (a LayoutElement's preferred size first), spacing between.</summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        protected void Layout(bool vertical)
        {
            var parent = transform as RectTransform;
            if (parent == null) return;
            Rect area = parent.rect;
            float at = 0f;
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeSelf) continue;
                var element = child.GetComponent<LayoutElement>();
                if (element != null && element.ignoreLayout) continue;
                Rect r = child.rect;
                float preferred = element == null ? -1f : vertical ? element.preferredHeight : element.preferredWidth;
                float size = preferred >= 0f ? preferred : vertical ? r.height : r.width;
                // Children are only moved here, never resized, and there is no padding or child
                // alignment. Unity's group can also size its children and applies its padding and
                // alignment.
                child.localPosition = vertical
                    ? new Vector3(area.x - r.x, area.y + area.height - at - r.y - r.height, child.localPosition.z)
                    : new Vector3(area.x + at - r.x, area.y + area.height - r.y - r.height, child.localPosition.z);
                at += size + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected override void Layout() { Layout(false); } }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected override void Layout() { Layout(true); } }

    /// <summary>Sizes its RectTransform to the preferred or minimum size of the object's layout elements (LayoutElement first, then Text, then Image).</summary>
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }

        public virtual void SetLayoutHorizontal() { Fit(horizontalFit, RectTransform.Axis.Horizontal); }
        public virtual void SetLayoutVertical() { Fit(verticalFit, RectTransform.Axis.Vertical); }

        private void Fit(FitMode mode, RectTransform.Axis axis)
        {
            var rt = transform as RectTransform;
            if (mode == FitMode.Unconstrained || rt == null) return;
            bool h = axis == RectTransform.Axis.Horizontal, min = mode == FitMode.MinSize;
            float size = -1f;
            var le = GetComponent<LayoutElement>();
            if (le != null && le.isActiveAndEnabled && !le.ignoreLayout) size = min ? (h ? le.minWidth : le.minHeight) : (h ? le.preferredWidth : le.preferredHeight);
            if (size < 0f)
            {
                var text = GetComponent<Text>();
                var image = GetComponent<Image>();
                if (min) size = 0f;
                else if (text != null) size = h ? text.preferredWidth : text.preferredHeight;
                else if (image != null) size = h ? image.preferredWidth : image.preferredHeight;
                else size = 0f;
            }
            rt.SetSizeWithCurrentAnchors(axis, size);
        }
    }

    /// <summary>
    /// This stub has no members, while Unity's LayoutRebuilder offers methods such as
    /// ForceRebuildLayoutImmediate and MarkLayoutForRebuild.
    /// </summary>
    public static class LayoutRebuilder
    {
    }

    public class RectMask2D : UIBehaviour
    {
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>The rect in world space (the canvas is taken as unscaled at the origin).</summary>
        public Rect canvasRect
        {
            get
            {
                var rt = rectTransform;
                if (rt == null) return new Rect();
                Rect r = rt.rect;
                Vector3 p = rt.position;
                return new Rect(r.x + p.x, r.y + p.y, r.width, r.height);
            }
        }
    }
}
