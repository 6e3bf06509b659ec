/*
 * Raises the Scroll UnityEvent whenever a scroll event reaches this object, without passing on the
 * scroll delta.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Branevia.HorizonChase.NewUI.Utilities
{
    public class TrackSelectionScrollHandler : MonoBehaviour, IScrollHandler
    {
        public UnityEvent Scroll = new UnityEvent();

        public void OnScroll(PointerEventData eventData)
        {
            Scroll.Invoke();
        }
    }
}
