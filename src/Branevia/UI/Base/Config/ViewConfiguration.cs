using System.Collections.Generic;
using UnityEngine;

namespace Branevia.UI.Base.Config
{
    /// <summary>
    /// The layer a view lives on and the states of that layer that show it (see UIManager).
    /// </summary>
    public class ViewConfiguration : MonoBehaviour
    {
        public int Layer;

        [UIState]
        public List<string> ShowOnStateList = new List<string>();
    }
}
