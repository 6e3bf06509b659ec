/*
 * Sends Unity's LateUpdate to the jobs manager so that its after-late-update jobs run.
 */
using UnityEngine;

namespace Branevia.HorizonChase.Jobs
{
    public class AfterLateUpdateProxy : MonoBehaviour
    {
        private void LateUpdate()
        {
            JobsManager.Instance.FireAfterLateUpdateJobs();
        }
    }
}
