/*
 * Reparents itself under a sibling picked by an absolute or relative index, then moves to a set
 * child index there. It retries each Update until the target exists, and does this only once.
 */
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Component
{
	public class AttachToSibling : MonoBehaviour
	{        
        public bool IndexIsRelative = true;
        public int SiblingIndexToAttachTo = 1;
        public int IndexToSetAfterAttaching = 0;

        private bool _isAttached = false;

		private void Update()
		{
			if (_isAttached)
			{
				return;
			}
			
			// A relative index is added to this object's index; for example, at sibling 2 with the
			// default 1, the target is child 3.
			int indexToAttachTo = SiblingIndexToAttachTo;
			if (IndexIsRelative)
			{
				indexToAttachTo += transform.GetSiblingIndex();
			}
	
			// If the target is not there yet, it tries again next frame.
			if (indexToAttachTo >= transform.parent.childCount)
			{
				return;
			}
			
			var root = transform.parent.GetChild(indexToAttachTo);
			if (root != null)
			{
				transform.parent = root;
				transform.SetSiblingIndex(IndexToSetAfterAttaching);
				_isAttached = true;
			}
		}
	}
}
