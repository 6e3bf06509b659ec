/*
 * Runs the splash as a coroutine: it raises PlayingCustomSplash, starts the splash animation,
 * loads the Title scene additively and makes it active, waits for main scenes and UI preloading to
 * finish, then hides the splash, turns off UICamera and unloads the Splash scene.
 */
using Branevia.HorizonChase.Manager;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;


public class CustomSplashScreen : MonoBehaviour
{
    public Animator SplashAnimator;
    public GameObject UICamera;

    private int _sceneLoadCount = 0;

    const string SPLASH_BOOL = "splash_on";

    public static bool PlayingCustomSplash;

	IEnumerator Start()
    {
        PlayingCustomSplash = true;
        yield return new WaitForSeconds(0.1f);
        SplashAnimator.SetBool(SPLASH_BOOL, true);
        yield return new WaitForSeconds(1);
        yield return SceneManager.LoadSceneAsync(HorizonScene.Title, LoadSceneMode.Additive);
        // Title can be made active only after its load completes, which the yield above
        // guarantees.
        SceneManager.SetActiveScene(HorizonScene.Title);
        yield return new WaitUntil(() => Branevia.HorizonChase.Data.StaticData.HasLoadedMainScenes && UIPreLoader.IsDone);
        yield return new WaitForSeconds(1);
        SplashAnimator.SetBool(SPLASH_BOOL, false);
        yield return new WaitForSeconds(0.13f);
        PlayingCustomSplash = false;
        UICamera.SetActive(false);
        yield return new WaitForSeconds(1);
        SceneManager.UnloadSceneAsync(HorizonScene.Splash);
    }

}
