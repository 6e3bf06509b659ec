/*
 * Keeps a LerpScrollRect scrolled to the selected item. On every frame that this object is the
 * EventSystem selection, it finds which child of ReferenceParent contains it and turns that
 * child's index into a normalized scroll target.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Branevia.HorizonChase.NewUI.Component
{
    public class SnapScrollRectOnSelect : UnityEngine.MonoBehaviour
    {
        public Transform ReferenceParent;
        public int LowerChildCountOffset;
        public int UpperChildCountOffset;

        private void Awake()
        {
            if (ReferenceParent == null)
            {
                ReferenceParent = transform.parent;
            }
        }

        /// <summary>
        /// Climbs from child to the ancestor directly under root and returns that ancestor's
        /// sibling index, or -1 if the scene root is reached without meeting root.
        /// </summary>
        private int GetSiblingIndex(Transform root, Transform child)
        {
            if (child.parent == null)
            {
                return -1;
            }
            
            if (child.parent == root)
            {
                return child.GetSiblingIndex();
            }

            return GetSiblingIndex(root, child.parent);
        }

        private void Update()
        {
            if (EventSystem.current.currentSelectedGameObject == gameObject)
            {
                Snap();
            }
        }

        private void Snap()
        {
            if (ReferenceParent == null)
            {
                return;
            }
            
            LerpScrollRect scroll = GetComponentInParent<LerpScrollRect>();

            if (scroll == null)
            {
                return;
            }

            // The offsets skip non-item children at both ends. For example, with 10 children,
            // offsets 1 and 1, and the item under child 5: index 4, denominator 8, fraction 0.5,
            // target 0.5; the item under child 1 gives target 1.
            int siblingIndex = GetSiblingIndex(ReferenceParent, transform) - LowerChildCountOffset;
            
            if (siblingIndex < 0)
            {
                return;
            }

            int denominator = (ReferenceParent.childCount - LowerChildCountOffset - UpperChildCountOffset);
            
            if (denominator <= 0)
            {
                return;
            }

            float percentage = Mathf.Clamp01((float) siblingIndex / denominator);
            
            scroll.SetNormalizedTarget(1f - percentage);

            
        }
    }
}
