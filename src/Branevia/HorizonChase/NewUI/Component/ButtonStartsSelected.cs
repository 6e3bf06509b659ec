/*
 * Moves UI selection to this object's Selectable through SelectionHelper every time the object is
 * enabled.
 */
using Branevia.HorizonChase.NewUI.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.Component
{
    [RequireComponent(typeof(Selectable))]
    public class ButtonStartsSelected : MonoBehaviour
    {
        private void OnEnable()
        {
            SelectionHelper.Select(gameObject);
        }
    }
}
