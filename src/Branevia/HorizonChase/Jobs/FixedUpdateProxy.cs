using UnityEngine;

namespace Branevia.HorizonChase.Jobs
{
    /// <summary>
    /// A simple script that proxies Unity's FixedUpdate message to the jobs manager
    /// </summary>
    public class FixedUpdateProxy : MonoBehaviour
    {
        /// <summary>
        /// Runs at the physics rate, which can be several times per frame or not at all in a given
        /// frame.
        /// </summary>
        private void FixedUpdate()
        {
            JobsManager.Instance.ExecuteFixedUpdate();
        }
    }
}
