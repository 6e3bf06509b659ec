/*
 * Runs the end-of-championship podium scene for multi-race modes, either tournament or endurance.
 * Start works out the mode, ranks the racers and builds the top three cars on their podium slots.
 * It then shows the results UI and, when the player made the top three, raises the mode's static
 * ending event. Proceed picks one of two paths. On defeat it schedules the defeat screen. On a win
 * it starts the animator and a coroutine that spins the wheels, waits, and then shows the podium
 * screen. SkipToEnd shortens that coroutine by zeroing the same timer it counts down, and it
 * relies on the animator that Proceed's winning path fetched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.Util;
using UnityEngine;

namespace Branevia.HorizonChase.Manager
{
    public class MultiRaceEndingManager : MonoBehaviour
    {
        /// <summary>
        /// Hashed once so the animator bool can be set without hashing the string on each call.
        /// </summary>
        private static readonly int _animatorHashStart = Animator.StringToHash("start");

        /// <summary>
        /// Assigned in Start, so it is null until this component's Start has run.
        /// </summary>
        public static MultiRaceEndingManager Instance;
        public static Action<UserProfile.EEnduranceMode, int> OnEnduranceEndingStarted;
        public static Action<UserProfile.ETournamentMode, int> OnTournamentEndingStarted;

        /// <summary>
        /// Set only by the podium coroutine once the podium screen is shown, and reset when this
        /// object is destroyed so the flag does not outlive the scene.
        /// </summary>
        public static bool IsShowingPodium { get; private set; }

        /// <summary>
        /// Seconds of wheel spinning before the podium delay starts. The coroutine counts this
        /// field down in place, and SkipToEnd sets it to zero.
        /// </summary>
        public float WaitPresentStop = 0.2f;
        /// <summary>
        /// Seconds to wait after the wheels stop before the podium screen is shown. It is also
        /// consumed in place.
        /// </summary>
        public float WaitPresentPodium = 0.1f;
        /// <summary>
        /// Degrees per second applied to every wheel transform while WaitPresentStop runs.
        /// </summary>
        public float WheelAnglePerSecond = 20f;

        private Animator _animator;

        /// <summary>
        /// Renderers whose shared materials are shuffled among themselves on Start.
        /// </summary>
        public MeshRenderer[] material_flags;
        /// <summary>
        /// Podium slots indexed by finishing place (0 is first). There must be at least as many
        /// slots as cars placed, up to three.
        /// </summary>
        public Transform[] car_transforms;
        public Material DefaultShadowMaterial;
        public Material PodiumShadowMaterial;
        public AudioClip MusicWin;
        public AudioClip MusicFailed;
        public EnvironmentManager EnvironmentManager;
        public AudioSource MusicAudioSource;

        /// <summary>
        /// Front and back wheel transforms, two per podium car, filled in Start and spun by the
        /// coroutine.
        /// </summary>
        private readonly List<Transform> _wheels = new List<Transform>();
        /// <summary>
        /// True when none of the top three racers is a player. Proceed reads it to choose between
        /// the defeat path and the podium path.
        /// </summary>
        private bool _defeated = false;
        private EGameMode _mode;

        private void OnDestroy()
        {
            IsShowingPodium = false;
        }

        // Use this for initialization
        private void Start()
        {
            Instance = this;
            InputHandler.CreateInstance();

            _defeated = false;

            _wheels.Clear();

            if (material_flags.Length > 0)
            {
                // Snapshots the materials in their original order before any are reassigned.
                // Without it, later renderers would read materials that were already overwritten.
                var materials = material_flags.Select(t => t.sharedMaterial).ToArray();
                int i = 0;
                // Visits the renderers in random order and hands out the snapshot in order, so the
                // materials are permuted. For example, with flags holding A, B, C and a random
                // order of 2, 0, 1, flag 2 gets A, flag 0 gets B and flag 1 gets C.
                foreach (var meshRenderer in material_flags.OrderBy(t => UnityEngine.Random.value))
                {
                    meshRenderer.sharedMaterial = materials[i];
                    ++i;
                }
            }

            // Tournament is the default; endurance is chosen only when the current data is
            // endurance data.
            _mode = EGameMode.Tournament;

            if (StaticData.GameModeData is EnduranceGameModeData)
            {
                _mode = EGameMode.Endurance;
            }
            else
                SetEnvironmentData();

            // With no game mode data, a tournament is started at Easy and Proceed runs at once.
            if (StaticData.GameModeData == null)
            {
                if (_mode == EGameMode.Endurance)
                {
                    StaticData.SelectGameMode(EGameMode.Endurance);
                    StaticData.StartSelectedGameMode();

                    ((EnduranceGameModeData)StaticData.GameModeData).Difficulty = UserProfile.EEnduranceMode.Races36;
                    ((EnduranceGameModeData)StaticData.GameModeData).StartNew();
                }
                else
                {
                    StaticData.SelectGameMode(EGameMode.Tournament);
                    StaticData.StartSelectedGameMode();

                    ((TournamentGameModeData)StaticData.GameModeData).Difficulty = UserProfile.ETournamentMode.Easy;
                }

                Proceed();
            }

            var multiRace = StaticData.GameModeData as MultiRaceGameModeData;

            if (multiRace != null)
            {
                List<GameModeRacerData> last;

                // Prefers the order last shown on the results board and falls back to the mode's
                // own racer list. In both cases it takes the three highest TieBreakerScore values.
                if (ResultsBoardViewModel.LastListShown != null && ResultsBoardViewModel.LastListShown.Count > 0)
                {
                    last = ResultsBoardViewModel.LastListShown.Select(x => x.RacerData).OrderByDescending(t => t.TieBreakerScore).Take(3).ToList();
                }
                else
                {
                    last = multiRace.RacerData.OrderByDescending(t => t.TieBreakerScore).Take(3).ToList();
                }

                // All returns true for an empty list, so having no racers also counts as a defeat.
                _defeated = last.All(t => !t.IsPlayer);

                int i = 0;

                foreach (GameModeRacerData data in last)
                {
                    // Unity defers Destroy to the end of the frame, so childCount stays stable
                    // while this loop walks the slot's old children.
                    for (int j = 0; j < car_transforms[i].childCount; j++)
                        Destroy(car_transforms[i].GetChild(j).gameObject);

                    var go = CarModelDataList.Instance.GetNamedModel(data.CarId).ModelPrefab;
                    // Parented without keeping world position, then reset to the slot's origin.
                    // The prefab's own scale is copied back.
                    var car = Instantiate(go, car_transforms[i], false).GetComponent<Transform>();

                    car.localPosition = Vector3.zero;
                    car.localRotation = Quaternion.identity;
                    car.localScale = go.transform.localScale;

                    Array.ForEach(
                        car.GetComponentsInChildren<MeshRenderer>(true),
                        t =>
                        {
                            if (t.sharedMaterial.Equals(DefaultShadowMaterial))
                            {
                                t.sharedMaterial = PodiumShadowMaterial;
                            }
                        }
                    );

                    ++i;

                    // Wheels are found by a fixed hierarchy path under the car model.
                    _wheels.Add(car.Find("root/sub_root/wheels_front"));
                    _wheels.Add(car.Find("root/sub_root/wheels_back"));

                    if (data.IsPlayer)
                        CarColorDataList.Instance.ChangePlayerColor(car, data.PlayerUser, 0);
                }
            }

            // Results are shown before the ending events fire, whatever the outcome.
            UIStateManager.ShowResults();

            // Events fire only for a non-defeat with racer data present. Each carries the mode's
            // difficulty and the player's 1-based rank.
            if (!_defeated && multiRace != null && multiRace.RacerData != null)
            {
                if (_mode == EGameMode.Endurance)
                {
                    OnEnduranceEndingStarted.SafeCall(
                        ((EnduranceGameModeData)StaticData.GameModeData).Difficulty,
                        GetBestPlayerPosition()
                    );
                }
                else
                {
                    OnTournamentEndingStarted.SafeCall(
                        ((TournamentGameModeData)StaticData.GameModeData).Difficulty,
                        GetBestPlayerPosition()
                    );
                }
            }
        }

        /// <summary>
        /// Ranks all racers, not just the top three, by TieBreakerScore descending. It returns the
        /// 1-based index of the first player, for example 2 when the best player sorts second. It
        /// returns -1 when there is no game data or no player.
        /// </summary>
        private int GetBestPlayerPosition()
        {
            var data = (MultiRaceGameModeData)StaticData.GameModeData;

            if (data != null)
            {
                var sortedRacers = data.RacerData.OrderByDescending(t => t.TieBreakerScore).ToList();

                for (int i = 0; i < sortedRacers.Count; i++)
                {
                    if (sortedRacers[i].IsPlayer)
                        return i + 1;
                }
            }

            return -1;
        }

        /// <summary>
        /// Hides all UI layers, then runs two timed phases, one frame per loop. Each phase
        /// decrements its public timer by the frame time. At 60 fps the default 0.2 s spin lasts
        /// about 12 frames.
        /// </summary>
        private IEnumerator WaitUntilState()
        {
            UIStateManager.DisableAllLayers();

            while (WaitPresentStop > 0f)
            {
                WaitPresentStop -= Time.deltaTime;
                _wheels.ForEach(RotateWheel);
                yield return null;
            }

            while (WaitPresentPodium > 0f)
            {
                WaitPresentPodium -= Time.deltaTime;
                yield return null;
            }

            // The podium screen matches the mode chosen in Start.
            if (_mode == EGameMode.Endurance)
            {
                UIStateManager.ShowEndurancePodium();
            }
            else
            {
                UIStateManager.ShowTournamentPodium();
            }

            MultiRaceEndingManager.IsShowingPodium = true;
        }

        private void RotateWheel(Transform transf)
        {
            // Rotates around the wheel's local X axis, scaled by frame time. For example, 20
            // degrees per second × 0.05 s turns the wheel 1 degree that frame.
            transf.Rotate(Vector3.right, WheelAnglePerSecond * Time.deltaTime);
        }

        internal void Proceed()
        {
            if (_defeated)
            {
                // The defeat screen is deferred to the end of the frame instead of being shown
                // immediately.
                if (_mode == EGameMode.Endurance)
                    EventProxy.InvokeAtEndOfFrame(UIStateManager.ShowEnduranceDefeat);
                else
                    EventProxy.InvokeAtEndOfFrame(UIStateManager.ShowTournamentDefeat);
                MusicAudioSource.clip = MusicFailed;
            }
            else
            {
                // The animator is fetched only on this path, which SkipToEnd depends on.
                _animator = GetComponent<Animator>();
                _animator.SetBool(_animatorHashStart, true);

                StartCoroutine(WaitUntilState());

                MusicAudioSource.clip = MusicWin;
            }

            // Music and the ending cutscene state start on both paths, after the clip has been
            // chosen.
            MusicAudioSource.Play();
            UIStateManager.ShowEndingCutscene();
        }

        private void SetEnvironmentData()
        {
            // Called only when the mode is not endurance, and expects tournament data or null.
            var data = (TournamentGameModeData)StaticData.GameModeData;

            if (data != null && EnvironmentManager != null)
            {
                EnvironmentManager.OverrideData(data.DayTexture, data.NightTexture, data.AlphaTexture, data.EnvironmentAnimation);
            }
        }

        public void SkipToEnd()
        {
            // Turns the skip command off so it cannot be issued again.
            NewUI.ScreenMappedActions.ScreenMappedActionsManager.ToggleCommand("skip", false);

            // Once the animator's base layer is in the "End" state, skipping does nothing.
            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("End"))
                return;

            _animator.SetTrigger("skip");

            // Ends the coroutine's wheel phase on its next check, so only the podium delay remains
            // before the podium screen.
            WaitPresentStop = 0f;
        }
    }
}
