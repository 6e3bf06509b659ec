/*
 * A mesh effect that writes each UI vertex's position into uv1, normalized to 0–1 within a
 * bounding box. A first pass finds bounds over the whole mesh. A second pass walks the vertices
 * four at a time, treating each group as a quad. For each axis it uses either the whole-mesh
 * bounds or the quad's own.
 */
namespace UnityEngine.UI
{
    [AddComponentMenu("UI/Effects/Relative Position As UV1", 16)]
    public class UIRelativePositionUV1 : BaseMeshEffect
    {
        /// <summary>
        /// By default, x uses each quad's bounds and y uses the whole mesh's.
        /// </summary>
        public bool UseGlobalX  = false;
        public bool UseGlobalY  = true;

        protected UIRelativePositionUV1() {}

        public override void ModifyMesh(VertexHelper vh)
        {
            UIVertex vert = new UIVertex();

            // Bounds start at 0 rather than at the first vertex, so they always include the
            // origin: vertices spanning x 10 to 50 give 0 to 50.
            float minx = 0f;
            float miny = 0f;
            float maxx = 0f;
            float maxy = 0f;
            
            for (int i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref vert, i);
                minx = Mathf.Min(minx, vert.position.x);
                miny = Mathf.Min(miny, vert.position.y);
                maxx = Mathf.Max(maxx, vert.position.x);
                maxy = Mathf.Max(maxy, vert.position.y);
            }
            
            // The vertex count must be a multiple of four, as with quad-based text and images.
            for(int i = 0; i < vh.currentVertCount; i = i + 4)
            {
                // get local minmax:
                float localMinX = float.PositiveInfinity;
                float localMinY = float.PositiveInfinity;
                float localMaxX = float.NegativeInfinity;
                float localMaxY = float.NegativeInfinity;
                for(int n = i; n < i + 4; n++)
                {
                    vh.PopulateUIVertex(ref vert, n);
                        localMinX = Mathf.Min(localMinX, vert.position.x);
                        localMinY = Mathf.Min(localMinY, vert.position.y);
                        localMaxX = Mathf.Max(localMaxX, vert.position.x);
                        localMaxY = Mathf.Max(localMaxY, vert.position.y);
                }
                // apply to next 4 vertices in list:
                float minPosX = (UseGlobalX) ? minx : localMinX;
                float minPosY = (UseGlobalY) ? miny : localMinY;
                float maxPosX = (UseGlobalX) ? maxx : localMaxX;
                float maxPosY = (UseGlobalY) ? maxy : localMaxY;
                for (int n = i; n < i + 4; n++)
                {
                    vh.PopulateUIVertex(ref vert, n);
                    // InverseLerp returns 0 when min equals max. A vertex at x 20 in a quad
                    // spanning 10 to 30 gets 0.5 locally, or 0.4 against global bounds of 0 to 50.
                    vert.uv1 = new Vector2(Mathf.InverseLerp(minPosX, maxPosX, vert.position.x),
                                           Mathf.InverseLerp(minPosY, maxPosY, vert.position.y));
                        vh.SetUIVertex(vert, n);
                }
            } 
        }
    }
}
