using System;
using System.Collections;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI;
using Branevia.UI.Base;
using com.branevia.retroracers.model.item.game.race;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// Moves the game between its scenes behind the loading screen. The UI scene stays loaded; every
/// other scene is unloaded and the target scene is loaded additively and made active. The title's
/// UIStarter then picks the menu state after a race. A race is the scene named after its race item
/// id, loaded with the game and holder scenes.
/// </summary>
public class LoadingManager : MonoBehaviour
{
    private static LoadingManager m_instance;

    private static Action s_onLoadStart;
    private static Action s_onLoadFinish;

    /// <summary>
    /// Raised before scenes are unloaded, so objects that are about to go can stop their work.
    /// </summary>
    public static readonly UnityEvent OnUnloadAllScenes = new UnityEvent();

    /// <summary>
    /// True from the start of a load until the loading screen may hide.
    /// </summary>
    public static bool IsLoadingScene { get; private set; }

    public Action OnBeforeLoading;
    public Action<HorizonScene> OnLoadingStart;
    public Action OnRaceLoadingExit;
    public Action OnLoadingExit;
    public Action OnLoadRaceEnded;

    /// <summary>
    /// Null until the first load; the boot scenes are loaded by the splash and title scenes.
    /// </summary>
    public HorizonScene CurrentLoadedScene { get; private set; }

    public static LoadingManager Instance
    {
        // Lazily creates a host object, so mode data and managers can subscribe before any load.
        get
        {
            if (m_instance == null)
            {
                m_instance = new GameObject("~LoadingManager").AddComponent<LoadingManager>();
            }

            return m_instance;
        }
    }

    private void Awake()
    {
        if (m_instance != null && m_instance != this)
        {
            Destroy(this);
        }
        else
        {
            m_instance = this;
            transform.parent = null;
            DontDestroyOnLoad(this);
        }
    }

    /// <summary>
    /// onLoadStart runs when any load starts and onLoadFinish when its loading screen may hide.
    /// </summary>
    public static void AddListener(Action onLoadStart, Action onLoadFinish)
    {
        s_onLoadStart += onLoadStart;
        s_onLoadFinish += onLoadFinish;
    }

    public static void LoadScene(EProjectScene scene)
    {
        Instance.LoadHorizonScene(new HorizonScene(scene.GetSceneName()), null);
    }

    /// <summary>
    /// Makes raceId the race to play; the menus read it from StaticData.Race until it loads, the
    /// mode as its SelectedRace (a series' podium names the cup by it).
    /// </summary>
    public void CacheTrack(string raceId)
    {
        StaticData.Race = GameItemContainer.Instance.GetGameItem<Race>(raceId);
        if (StaticData.GameModeData != null)
        {
            StaticData.GameModeData.SelectedRace = StaticData.Race;
        }
    }

    /// <summary>
    /// Loads the cached race, again on a retry. OnBeforeLoading listeners may still swap
    /// StaticData.Race first.
    /// </summary>
    public void LoadCachedTrack()
    {
        OnBeforeLoading.SafeCall();
        StartLoad(new HorizonScene(StaticData.Race.ItemId, true), null);
    }

    /// <summary>
    /// canHideAnim, when given, holds the loading screen after the scene has loaded until it
    /// returns true.
    /// </summary>
    public void LoadHorizonScene(HorizonScene scene, Func<bool> canHideAnim = null)
    {
        OnBeforeLoading.SafeCall();
        StartLoad(scene, canHideAnim);
    }

    private void StartLoad(HorizonScene scene, Func<bool> canHideAnim)
    {
        IsLoadingScene = true;
        OnLoadingStart.SafeCall(scene);
        s_onLoadStart.SafeCall();
        UIStateManager.ShowLoading();
        StartCoroutine(LoadRoutine(scene, canHideAnim));
    }

    private IEnumerator LoadRoutine(HorizonScene scene, Func<bool> canHideAnim)
    {
        // A race's loading screen stays up at least the second a multi-race mode takes to move on to the race it loads
        // (MultiRaceGameModeData.LoadNextRace), so what the race's screens read describes that race.
        float shownUntil = Time.unscaledTime + 1f;

        // One frame for the loading screen to come up.
        yield return null;

        OnUnloadAllScenes.Invoke();
        UpdateableManager.Cleanup();
        for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
        {
            Scene loaded = SceneManager.GetSceneAt(i);
            if (loaded.name != HorizonScene.UI.Name)
            {
                yield return SceneManager.UnloadSceneAsync(loaded.name);
            }
        }

        // The race has gone with its scene: what the next scene enables (a podium's cars) is not in a race.
        if (StaticData.GameModeData != null)
        {
            StaticData.GameModeData.IsInRace = false;
        }

        // A race runs with the scenes of what belongs to no one track, loaded before it.
        if (scene.IsRace)
        {
            SceneManager.LoadSceneAsync(HorizonScene.Game, LoadSceneMode.Additive);
            SceneManager.LoadSceneAsync(HorizonScene.EmptyHolder, LoadSceneMode.Additive);
        }

        // Active as soon as it has loaded, before its scripts' Start, so what they create belongs to it and goes with it.
        AsyncOperation loading = SceneManager.LoadSceneAsync(scene.Name, LoadSceneMode.Additive);
        loading.completed += done =>
        {
            SceneManager.SetActiveScene(scene);
            // A race sets up with fresh race data, in its application's setup; until then the last race's stays for what still
            // reads it (its analytics). A scene without a race application has no race to set up.
            if (RRApplication.Instance != null)
            {
                RRApplication.Instance.OnBeforeInitialization += () => StaticData.CurrentRaceData = new CurrentRaceData();
            }
        };
        yield return loading;
        CurrentLoadedScene = scene;

        if (StaticData.GameModeData != null)
        {
            StaticData.GameModeData.IsInRace = scene.IsRace;
        }

        if (scene.IsRace)
        {
            UpdateableManager.StartWorkers();
            OnRaceLoadingExit.SafeCall();
        }

        // The new scene's Start runs before the hide check, since it may hold the screen.
        yield return null;
        if (canHideAnim != null)
        {
            yield return new WaitUntil(canHideAnim);
        }
        if (scene.IsRace)
        {
            yield return new WaitUntil(() => Time.unscaledTime >= shownUntil);
        }

        // The loading screen goes, unless the new scene has already shown another screen in its place.
        if (UIStateManager.IsStateActive(UIStates.Loading))
        {
            UIStateManager.DisableLayer(UIManager.Instance.PossibleStateMap[UIStates.Loading]);
        }

        IsLoadingScene = false;
        StaticData.HasLockedRaceConfig = false;
        OnLoadingExit.SafeCall();
        s_onLoadFinish.SafeCall();

        if (scene.IsRace)
        {
            OnLoadRaceEnded.SafeCall();
        }
    }
}
