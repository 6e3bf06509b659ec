/*
 * Commits the user profile through UserProfilePersistence each time the app is paused, but ignores
 * pause events until Start has set m_active.
 */
using UnityEngine;
using System.Collections;

public class AppPauseChecker : MonoBehaviour
{
    bool m_active;

    void Start()
    {
        m_active = true;
    }

    void OnApplicationPause(bool p_paused)
    {
        if (!m_active)
            return;
        
        if(p_paused)
        {
            UserProfilePersistence.Instance.CommitProfile();
        }
    }

    IEnumerator LoadMapCR()
    {
        yield return new WaitForEndOfFrame();

        LoadingManager.LoadScene(EProjectScene.Map);
    }
}
