/*
 * Runs the per-frame spline collision pass for every car and keeps the shared record of which
 * pairs collided this frame. Init is called once per race. It turns off Unity's automatic physics
 * step, stores the linear length of the last baked curve and initializes each car's detector. It
 * then spawns the GameObject whose OnEnable publishes Instance. WorkerUpdate skips its first call
 * and waits for the game-start event, then runs each phase across all cars before starting the
 * next. The static RegisterNewCollision and CollisionExistsInFrame helpers keep each pair recorded
 * at most once per frame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Jobs;
using Branevia.HorizonChase.Model.Game;
using UnityEngine;

namespace Branevia.HorizonChase.Manager
{
	public class SplineCollisionManager : MonoBehaviour, IUpdateable
	{
        /// <summary>
        /// BeginSample and EndSample share this one stopwatch, so samples can't nest: each
        /// BeginSample resets it and overwrites _sampleName.
        /// </summary>
        private static readonly Stopwatch _stopwatch = new Stopwatch();

        public List<PropAutoMover> PropList = new List<PropAutoMover>();

        public static float AproxLength;
        public static bool UseLateralPrediction { get; private set; }
        public const float LateralPredictionBelowFps = 25;

        public static SplineCollisionManager Instance { get; private set; }

        public bool IgnorePlayerToPlayerCollision { get; private set; }

        /// <summary>
        /// Static so the onGameStart handler added in Init can set it; Init resets it to false, and
        /// WorkerUpdate does nothing until it is true.
        /// </summary>
        private static bool _gameStarted;
        private bool _skippedFirstFrame;

        public static void Init()
        {
            Physics.autoSimulation = false;

            RRApplication.Instance.Game.onGameStart += () =>
            {
                _gameStarted = true;
            };
            AproxLength = RRApplication.Instance.Spline.LastBakedCurve.CalculateLinearLength();
            _gameStarted = false;

            foreach (BaseCar car in RRApplication.Instance.Game.AllCars)
            {
                car.SplineCollisionDetector.Init(car);
            }

            var go = new GameObject("~SplineCollisionManager");
            go.AddComponent<SplineCollisionManager>();
        }

        private void OnEnable()
        {
            Instance = this;
            // True only in Live Trials when the mode data says players start together; the cast
            // assumes GameModeData is LiveTrialsGameModeData in that mode.
            IgnorePlayerToPlayerCollision = StaticData.SelectedGameMode == EGameMode.LiveTrials
                && ((LiveTrialsGameModeData) StaticData.GameModeData).PlayersStartTogether;
        }

        #region Jobs

        private static string _sampleName;
        public static void BeginSample(string name)
        {
            _stopwatch.Reset();
            _stopwatch.Start();
            _sampleName = name;
        }

        public static void EndSample()
        {
            _stopwatch.Stop();
            JobsManager.Log("SplineCollisionDetector.{0}: {1:0.000} ms", _sampleName, _stopwatch.Elapsed.TotalMilliseconds);
        }
        #endregion

        public void WorkerUpdate(float deltaTime) //SplineCollisionManager update
		{
            // Skip the first frame so we can initialize the SplineFollowers
            if (!_skippedFirstFrame)
            {
                _skippedFirstFrame = true;
                return;
            }

            IList<BaseCar> allCars = RRApplication.Instance.Game.AllCars;

            if(! _gameStarted || allCars == null)
            {
                return;
            }

            UpdateUseLateralPrediction();

           // Each phase loops over every car before the next one begins, so all frame records are
           // cleared before any car sweeps. Entries that RegisterNewCollision writes into both
           // cars are therefore not wiped by a clear later in the same frame.
           BeginSample("ClearCollisionsThisFrame");
           for(int i = allCars.Count - 1; i >= 0; --i)
           {
               allCars[i].SplineCollisionDetector.ClearCollisionsThisFrame();
           }
           EndSample();

           BeginSample("Sweep");
           for(int i = allCars.Count - 1; i >= 0; --i)
           {
               allCars[i].SplineCollisionDetector.Sweep();
           }
           EndSample();

           BeginSample("Update");
           for (int i = allCars.Count - 1; i >= 0; --i)
           {
               allCars[i].SplineCollisionDetector.Update();
           }
           EndSample();

           BeginSample("RunDetectedCollisions");
           for (int i = allCars.Count - 1; i >= 0; --i)
           {
               allCars[i].SplineCollisionDetector.RunDetectedCollisions();
           }
           EndSample();

           BeginSample("RunDetectedPropCollisions");
           for (int i = allCars.Count - 1; i >= 0; --i)
           {
               allCars[i].SplineCollisionDetector.RunDetectedPropCollisions();
           }
           EndSample();

           // Lateral controllers run last, after both collision-running phases have finished for
           // every car.
           BeginSample("Update");
           for (int i = allCars.Count - 1; i >= 0; --i)
           {
               allCars[i].LateralController.Update();
           }
           EndSample();
		}

        void UpdateUseLateralPrediction()
        {
            // Example: a smoothed delta of 0.05 s gives 20 fps and turns prediction on, while
            // 0.033 s gives about 30 fps and turns it off; the test is inclusive, so exactly 0.04
            // s enables it.
            float fps = 1f / TimeManager.smoothDeltaTime;

            UseLateralPrediction = fps <= LateralPredictionBelowFps;
        }

        public void RegisterProp(PropAutoMover data)
        {
            // Duplicates are rejected with a logged error; UnRegisterProp silently ignores a prop
            // that was never added.
            if (PropList.Contains(data))
            {
                UnityEngine.Debug.LogError("Error: Tried to add existing prop data to SplineCollisionManager.");
                return;
            }

            PropList.Add(data);
        }

        public void UnRegisterProp(PropAutoMover data)
        {
            if(!PropList.Contains(data))
            {
                return;                
            }

            PropList.Remove(data);
        }

        public static bool RegisterNewCollision(BaseCar car1, BaseCar car2, CollisionHitData.HitSide car1HitSide)
        {
            // Checks both cars, so a pair already recorded from either side this frame is not
            // registered twice; false tells the caller nothing was added.
            if(CollisionExistsInFrame(car1, car2) == true)
            {
                return false;                
            }

            // Only Back is mirrored to Front: Back on car1 gives Front on car2, and any other car1
            // side gives car2 Back.
            CollisionHitData.HitSide car2HitSide =
                car1HitSide == CollisionHitData.HitSide.Back
                    ? CollisionHitData.HitSide.Front
                    : CollisionHitData.HitSide.Back;

            car1.SplineCollisionDetector.RegisterCollisionThisFrame(car2, car1HitSide);
            car2.SplineCollisionDetector.RegisterCollisionThisFrame(car1, car2HitSide);

            return true;
        }

        public static bool RegisterNewCollision(BaseCar car1, ColliderData prop, CollisionHitData.HitSide carHitSide)
        {
            if (CollisionExistsInFrame(car1, prop) == true)
            {
                return false;
            }

            // Only the car's detector records a prop hit; there is no mirrored entry.
            car1.SplineCollisionDetector.RegisterCollisionThisFrame(prop, carHitSide);

            return true;
        }

        public static bool CollisionExistsInFrame(BaseCar car1, BaseCar car2)
        {
            if (car1.SplineCollisionDetector.CollisionExistsThisFrame(car2) == true)
            {
                return true;
            }

            if (car2.SplineCollisionDetector.CollisionExistsThisFrame(car1) == true)
            {
                return true;
            }

            return false;
        }

        public static bool CollisionExistsInFrame(BaseCar car1, ColliderData prop)
        {
            if (car1.SplineCollisionDetector.CollisionExistsThisFrame(prop) == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// IUpdateable hooks with no work; everything this manager does runs from WorkerUpdate.
        /// </summary>
        public void MainFixedUpdate()
        {
        }

        public void MainUpdate()
        {
        }

        public void MainLateUpdate()
        {
        }
    }
}
