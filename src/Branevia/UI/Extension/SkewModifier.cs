/*
 * Skews an Image's mesh by shifting vertex positions horizontally by OffsetX and vertically by
 * OffsetY after the Image builds its geometry. The triangle stream is read into an array of
 * positions and changed there. The new positions are written back with Copy, keeping color,
 * normal, tangent, uv0 and uv1, and the stream then replaces the mesh. Simple and Filled images
 * shift the first six vertices. Sliced images with at least 54 vertices shift sets listed in index
 * tables. Other image types keep their positions.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using TooltipAttribute = UnityEngine.TooltipAttribute;

namespace Branevia.UI.Extension {
    [AddComponentMenu("UI/Effects/Skew Modifier", 10)]
    [RequireComponent (typeof(Image))]
    [ExecuteInEditMode]
    public class SkewModifier : BaseMeshEffect {

        #region VARIABLES
        /// <summary>
        /// Fetched on first use; after that Initialize returns true from the cache.
        /// </summary>
        private Image ImageComponent;

        /// <summary>
        /// FormerlySerializedAs loads values saved under the name Offset into OffsetX.
        /// </summary>
        [FormerlySerializedAs ("Offset")]
        [Tooltip ("OffsetX")]
        public float OffsetX;

        [Tooltip ("OffsetY")]
        public float OffsetY;
        #endregion

        #region UTITLITY FUNCTIONS
        private bool Initialize () {

            if (ImageComponent != null)
                return true;

            ImageComponent = GetComponent<Image> ();
            return ImageComponent != null;
        }
        #endregion

        #region BaseMeshEffect Interface
        /// <summary>
        /// Index of vertex v (0 to 2) of triangle t in a triangle stream with three vertices per
        /// triangle; V(4, 1) is 13, and V(18, 0) is 54, the vertex count of 18 triangles.
        /// </summary>
        public static int V(int t, int v) {
            return t * 3 + v;
        }

        private readonly System.Collections.Generic.List<UIVertex> _verts = new System.Collections.Generic.List<UIVertex>();

        /// <summary>
        /// Index tables for a sliced mesh of 18 triangles. Each outer table lists vertices moved by
        /// the full offset, and each internal table lists vertices moved by the offset times a
        /// scale factor. Upper and lower tables move along x; left and right tables move along y.
        /// </summary>
        private static readonly int[] upperVertex = { V(4, 1), V(4, 2), V(5, 0), V(10, 1), V(10, 2), V(11, 0), V(16, 1), V(16, 2), V(17, 0) };
        private static readonly int[] upperInternalVertex = { V(2, 1), V(2, 2), V(3, 0), V(4, 0), V(5, 1), V(5, 2), V(8, 1), V(8, 2), V(9, 0), V(10, 0), V(11, 1), V(11, 2), V(14, 1), V(14, 2), V(15, 0), V(16, 0), V(17, 1), V(17, 2) };

        private static readonly int[] lowerVertex = { V(0, 0), V(1, 2), V(1, 1), V(6, 0), V(7, 1), V(7, 2), V(12, 0), V(13, 1), V(13, 2) };
        private static readonly int[] lowerInternalVertex = { V(0, 1), V(0, 2), V(1, 0), V(2, 0), V(3, 1), V(3, 2), V(6, 1), V(6, 2), V(7, 0), V(8, 0), V(9, 1), V(9, 2), V(12, 1), V(12, 2), V(13, 0), V(14, 0), V(15, 1), V(15, 2) };

        private static readonly int[] leftVertex = { V(0, 0), V(0, 1), V(1, 2), V(2, 0), V(2, 1), V(3, 2), V(4, 0), V(4, 1), V(5, 2) };
        private static readonly int[] leftInternalVertex = { V(0, 2), V(1, 0), V(1, 1), V(2, 2), V(3, 0), V(3, 1), V(4, 2), V(5, 0), V(5, 1), V(6, 0), V(6, 1), V(7, 2), V(8, 0), V(8, 1), V(9, 2), V(10, 0), V(10, 1), V(11, 2) };

        private static readonly int[] rightVertex = { V(12, 2), V(13, 0), V(13, 1), V(14, 2), V(15, 0), V(15, 1), V(16, 2), V(17, 0), V(17, 1) };
        private static readonly int[] rightInternalVertex = { V(6, 2), V(7, 0), V(7, 1), V(8, 2), V(9, 0), V(9, 1), V(10, 2), V(11, 0), V(11, 1), V(12, 0), V(12, 1), V(13, 2), V(14, 0), V(14, 1), V(15, 2), V(16, 0), V(16, 1), V(17, 2) };

        /// <summary>
        /// Returns the new vertex with the offset/skew based on position
        /// </summary>
        /// <param name="pVertexHelper">VertexHelper of the current skewed image</param>
        public override void ModifyMesh (VertexHelper pVertexHelper) {

            if (!IsActive())
                return;

            if (!Initialize ())
                return;

            _verts.Clear ();
            pVertexHelper.GetUIVertexStream (_verts);

            // UIVertex is a struct, so its position cannot be changed through the list indexer;
            // positions are edited in an array instead.
            var verts = _verts.Select (item => item.position).ToArray ();

            if(verts.Length > 0)
            {
                // The first six vertices get opposite shifts: 0, 4 and 5 move right by OffsetX and
                // 1, 2 and 3 move left; 0, 1 and 5 move down by OffsetY and 2, 3 and 4 move up.
                if(ImageComponent.type == Image.Type.Simple || ImageComponent.type == Image.Type.Filled)
                {
                    verts[0] += new Vector3(OffsetX, -OffsetY);
                    verts[1] -= new Vector3(OffsetX, OffsetY);

                    verts[2] -= new Vector3(OffsetX, -OffsetY);
                    verts[3] -= new Vector3(OffsetX, -OffsetY);

                    verts[4] += new Vector3(OffsetX, OffsetY);
                    verts[5] += new Vector3(OffsetX, -OffsetY);
                }
                else if(ImageComponent.type == Image.Type.Sliced && verts.Length >= V(18, 0))
                {
                    // Each factor compares the distance between two vertices of one triangle with
                    // half the distance from V(0, 0) to V(4, 1). With a half-distance of 50 and 10
                    // between V(0, 0) and V(0, 1), gammaX is 1 - 10/50 = 0.8, so the lower
                    // internal vertices move by 0.8 × OffsetX. zetaX uses triangle 4 for the upper
                    // ones.
                    float maxDistance = Vector3.Distance(verts[V(0, 0)], verts[V(4, 1)]) / 2.0f;
                    float gammaX = 1.0f - Vector3.Distance(verts[V(0, 0)], verts[V(0, 1)]) / maxDistance;
                    float zetaX = 1.0f - Vector3.Distance(verts[V(4, 0)], verts[V(4, 1)]) / maxDistance;

                    // lower left parte
                    foreach (var i in lowerVertex)
                    {
                        verts[i] += new Vector3(OffsetX, 0);
                    }

                    // lower internal 
                    foreach (var i in lowerInternalVertex)
                    {
                        verts[i] += new Vector3(OffsetX * gammaX, 0);
                    }

                    // upper right part
                    foreach (var i in upperVertex)
                    {
                        verts[i] -= new Vector3(OffsetX, 0);
                    }

                    // upper internal
                    foreach (var i in upperInternalVertex)
                    {
                        verts[i] -= new Vector3(OffsetX * zetaX , 0);
                    }

                    // The vertical factors follow the same rule, using V(1, 2) and V(1, 1) for the
                    // left side and V(13, 1) and V(13, 2) for the right side.
                    float maxDistanceY   = Vector3.Distance(verts[V(1, 2)], verts[V(13, 1)]) / 2.0f;
                    float gammaY         = 1.0f - Vector3.Distance(verts[V(1, 2)], verts[V(1, 1)]) / maxDistanceY;
                    float zetaY          = 1.0f - Vector3.Distance(verts[V(13, 1)], verts[V(13, 2)]) / maxDistanceY;

                    // right part
                    foreach (var i in rightVertex)
                    {
                        verts[i] += new Vector3(0, OffsetY);
                    }
                    
                    // right internal
                    foreach (var i in rightInternalVertex)
                    {
                        verts[i] += new Vector3(0, OffsetY * zetaY);
                    }

                    // left part
                    foreach (var i in leftVertex)
                    {
                        verts[i] -= new Vector3(0, OffsetY);
                    }

                    // left internal
                    foreach (var i in leftInternalVertex)
                    {
                        verts[i] -= new Vector3(0, OffsetY * gammaY);
                    }
                }

                // copy positions
                for (int i = 0; i < verts.Length; i++)
                {
                    _verts[i] = Copy(_verts[i], verts[i]);
                }
            }

            // Rebuilds the mesh from the stream whenever the checks above pass, even when no
            // position was changed.
            pVertexHelper.Clear ();
            pVertexHelper.AddUIVertexTriangleStream (_verts);        
        }

        /// <summary>
        /// Generate a new vertex based on a reference vertex
        /// </summary>
        /// <param name="reference">reference vertex</param>
        /// <param name="pPosition">new position of the vertex</param>
        public UIVertex Copy (UIVertex reference, Vector3 pPosition) {
            var result = new UIVertex {

                // setting common vertex data
                position = pPosition,

                color = reference.color,
                normal = reference.normal,
                tangent = reference.tangent,
                uv0 = reference.uv0,
                uv1 = reference.uv1
            };

            return result;
        }

        #endregion
    }
}
