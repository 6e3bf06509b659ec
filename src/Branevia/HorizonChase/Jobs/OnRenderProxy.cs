/*
 * Starts JobsManager's render-time collision job from a camera's pre-render callback, at most once
 * per frame even when several cameras carry this component.
 */
namespace Branevia.HorizonChase.Jobs
{
    using UnityEngine;

    [RequireComponent(typeof(Camera))]
    public class OnRenderProxy : MonoBehaviour
    {
        private static int _lastFrameDispatched = -1;

        private void OnPreRender() {
            if (_lastFrameDispatched >= Time.frameCount) {
                return;
            }

            _lastFrameDispatched = Time.frameCount;

            JobsManager.Instance.FireOnRenderJobs();
        }
    }
}
