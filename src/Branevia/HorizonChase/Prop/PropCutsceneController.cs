/*
 * Bends the sideways and vertical placement of a group of props to follow a path laid out by the
 * children of TrackRoot. When enabled, it collects its own children, strips their MonoBehaviours
 * and records each child's starting local x. Every frame it looks up the path offset at each
 * child's depth, sets the child's local y to that offset, and sets its x to the stored start plus
 * the offset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Branevia.HorizonChase.Prop
{
    public class PropCutsceneController : MonoBehaviour
    {
        public Transform TrackRoot;
    
        private List<Transform> _children;
    
        private Dictionary<Transform, float> _originalOffsets = new Dictionary<Transform, float>();
    
        private void OnEnable()
        {
            if (TrackRoot == null)
                return;
            
            GetChildren();
            RefreshOriginalOffsets();
        }
    
        // discover children
        private void GetChildren()
        {
            _children = new List<Transform>();
            foreach(Transform child in transform)
            {
                _children.Add(child);
             
                // remove the children's components
                var comps = child.GetComponents<MonoBehaviour>();
                for(int i = 0; i < comps.Length; i++)
                {
                    DestroyImmediate(comps[i]);
                }
            }
        }
    
        
        private void RefreshOriginalOffsets()
        {
            for (int i = 0; i < _children.Count; i++)
            {
                _originalOffsets[_children[i]] = _children[i].localPosition.x;
            }
        }
        
        /// <summary>
        /// Returns zero outside the depth range 0 to 250. Inside that range it finds the first node
        /// deeper than z and interpolates x and y between that node and the one before it. Example:
        /// nodes at z 0, 50 and 100 with z of 70 give from 1, to 2 and t of 0.4.
        /// </summary>
        private Vector2 GetNodeOffset(float z)
        {
            if (z < 0 || z > 250)
                return Vector2.zero;
            
            int from = TrackRoot.childCount - 2;
            int to = TrackRoot.childCount - 1;
            
            for (int i = 0; i < TrackRoot.childCount; i++)
            {
                if (TrackRoot.GetChild(i).localPosition.z > z)
                {
                    // z before the first node uses the first node alone; if no node lies
                    // past z, the last two nodes are used and InverseLerp clamps.
                    from = Mathf.Max(i-1, 0);
                    to = i;
                    break;
                }
            }

            var transformFrom = TrackRoot.GetChild(from);
            var transformTo = TrackRoot.GetChild(to);

            float t = Mathf.InverseLerp(transformFrom.localPosition.z, transformTo.localPosition.z, z);
            
            return Vector2.Lerp(new Vector2(transformFrom.localPosition.x, transformFrom.localPosition.y), new Vector2(transformTo.localPosition.x, transformTo.localPosition.y), t);
        }
        
        private void Update()
        {
            if (TrackRoot == null)
                return;
            
            for (int i = 0; i < _children.Count; i++)
            {
                // Nodes are compared by local z, so the child's z is taken in TrackRoot space.
                var offset = GetNodeOffset(TrackRoot.InverseTransformPoint(_children[i].position).z);

                var pos = _children[i].localPosition;
                // The x keeps the child's own sideways spacing, while the y is replaced outright
                // by the path height.
                pos.x = _originalOffsets[_children[i]] + offset.x;
                pos.y = offset.y;
                
                _children[i].localPosition = pos;
            }
        }
    }
}
