/*
 * Schedules per-player game updates as Unity jobs chained by dependency handles, so that
 * registered targets run on worker threads between frame phases. Register and RegisterTransform
 * queue add requests, and the Unregister methods queue removals. ExecuteAdds and ExecuteRemoves
 * apply these queues to grids of lists indexed by player and update order, and two dictionaries
 * record each target's slot so a swap-back removal can find it and fix the target that moved. Each
 * frame the collision job feeds the curve position job, which gates the update-tier and
 * after-late-update chains. LateUpdate completes every player's end handle before the containers
 * change again.
 */
namespace Branevia.HorizonChase.Jobs {
    using Branevia.HorizonChase.Data;
    using Branevia.HorizonChase.Manager;
    using Branevia.Patterns.Array;
    using Unity.Collections;
    using Unity.Jobs;
    using UnityEngine;
    using UnityEngine.Jobs;
    using System.Collections.Generic;
    using System;
    using System.Runtime.CompilerServices;

    // This class handles job dispatching for the game.
    // Its main purpose is to take task processing intensive routines such as
    // spline sampling calculations and run it in parallel on the CPU's idle
    // cores for when the main thread doesn't need to do anything until the
    // next frame begins rendering.
    //
    // Targets are registered per player and per update order, either as an
    // IUpdateable (whose WorkerUpdate runs inside a worker job) or as an
    // ITransformUpdateable (whose WorkerTransformUpdate runs inside a parallel
    // transform job with access to its transform).

    public class JobsManager : MonoBehaviour {
        #region Update Order Lists

        /// <summary>
        /// These orders are scheduled in the update pass, in array order. CurveSampler must precede
        /// CurveSamplerToTrack, which must precede TrackNode, which must precede Props, because
        /// each case in FireJobs depends on the handle the previous one stored. If the order were
        /// swapped, a job would chain to the handle left over from the previous frame.
        /// </summary>
        private static readonly EUpdateOrder[] _updateOrders = new[] {
            EUpdateOrder.CurveSampler,
            EUpdateOrder.CurveSamplerToTrack,
            EUpdateOrder.TrackNode,
            EUpdateOrder.WheelSpinner,
            EUpdateOrder.Props
        };

        /// <summary>
        /// These are scheduled by FireAfterLateUpdateJobs. Collidable comes first because
        /// EnemyVisibilityVerifier waits on its handle, and the three car orders wait on
        /// EnemyVisibilityVerifier.
        /// </summary>
        private static readonly EUpdateOrder[] _afterLateUpdateOrders = new[] {
            EUpdateOrder.Collidable,
            EUpdateOrder.EnemyVisibilityVerifier,
            EUpdateOrder.EnemyCars,
            EUpdateOrder.AnotherPlayerCars,
            EUpdateOrder.GhostCar,
        };

        /// <summary>
        /// All three depend only on the curve position handle, so their order among themselves does
        /// not matter. They are queued without an immediate flush, and FireInitialJobs flushes
        /// them.
        /// </summary>
        private static readonly EUpdateOrder[] _whateverUpdateOrders = new[] {
            EUpdateOrder.ReplayRecorder,
            EUpdateOrder.Minimap,
            EUpdateOrder.TireBoundsNotifier,
        };

        #endregion
        #region Struct Containers

        // Add and remove request types;
        private struct AddRequest {
            /// <summary>
            /// Register sets only Target and RegisterTransform sets only TargetTransform.
            /// ExecuteAdds checks Target first.
            /// </summary>
            public int PlayerId;
            public EUpdateOrder UpdateOrder;
            public IUpdateable Target;
            public ITransformUpdateable TargetTransform;
        }

        /// <summary>
        /// Each constructor nulls the other field so that ExecuteRemoves can tell which register
        /// the request belongs to.
        /// </summary>
        private struct RemoveRequest {
            public readonly IUpdateable Target;
            public readonly ITransformUpdateable TargetTransform;

            public RemoveRequest(IUpdateable updateable) {
                Target = updateable;
                TargetTransform = null;
            }

            public RemoveRequest(ITransformUpdateable updateable) {
                Target = null;
                TargetTransform = updateable;
            }
        }

        // Class to keep track target's position in the targets ordered list;
        private class TransformUpdateEntry : IDisposable {
            /// <summary>
            /// Slot i of TargetArray and slot i of AccessArray refer to the same target, and only
            /// the first Count slots are live. Add and the swap-back in RemoveAt keep the two
            /// arrays aligned.
            /// </summary>
            public readonly ITransformUpdateable[] TargetArray;
            public TransformUpdateEntry(int capacity) {
                TargetArray = new ITransformUpdateable[capacity];
                AccessArray = new TransformAccessArray(capacity, -1);
            }

            public TransformAccessArray AccessArray { get; private set; }
            public int Count { get; private set; }

            /// <summary>
            /// Appends at Count and returns that index, which ExecuteAdds stores as the target's
            /// ArrayPosition.
            /// </summary>
            public int Add(ITransformUpdateable target) {
                lock (_lock) {
                    int index = Count;
                    TargetArray[index] = target;
                    AccessArray.Add(target.Transform);

                    Count++;
                    return index;
                }
            }

            /// <summary>
            /// A negative index is ignored, which covers Remove passing the -1 that IndexOf returns
            /// for an absent target.
            /// </summary>
            public void RemoveAt(int index) {
                if (index < 0) {
                    return;
                }

                lock (_lock) {
                    // Swap-back step. With Count 5, removing index 1 copies the target in slot 4
                    // into slot 1, AccessArray does the same, and Count becomes 4. The moved
                    // target's register entry is then set to 1. Removing slot 4 leaves index equal
                    // to the new Count, so nothing is fixed up.
                    int moveIndex = Count - 1;
                    TargetArray[index] = TargetArray[moveIndex];
                    AccessArray.RemoveAtSwapBack(index);

                    Count--;

                    // Update the modified item's position in this transform group;
                    if (index < Count && Instance._transformRegister.TryGetValue(TargetArray[index], out RegisteredPosition regPos)) {
                        regPos.ArrayPosition = index;
                        Instance._transformRegister[TargetArray[index]] = regPos;
                    }
                }
            }

            /// <summary>
            /// Monitor locks are re-entrant, so the lock that RemoveAt takes inside this one does
            /// not block.
            /// </summary>
            public void Remove(ITransformUpdateable target) {
                lock (_lock) {
                    RemoveAt(Array.IndexOf(TargetArray, target));
                }
            }

            /// <summary>
            /// The isCreated check skips an array that is not allocated.
            /// </summary>
            public void Dispose() {
                if (AccessArray.isCreated) {
                    AccessArray.Dispose();
                }
            }

            /// <summary>
            /// The access array is disposed and reallocated at full capacity. Resetting Count to 0
            /// makes the old TargetArray references unreachable for Execute and Add.
            /// </summary>
            public void Clear() {
                lock (_lock) {
                    Dispose();
                    AccessArray = new TransformAccessArray(TargetArray.Length, -1);
                    Count = 0;
                }
            }

            /// <summary>
            /// Each entry has its own lock because RemoveAt can run inside ExecuteAddsRemovesJob on
            /// a worker thread.
            /// </summary>
            private readonly object _lock = new object();
        }

        /// <summary>
        /// Records a target's player row, update-order column and index in that cell. It must be
        /// rewritten whenever a swap-back moves the target.
        /// </summary>
        private struct RegisteredPosition {
            public int PlayerId;
            public EUpdateOrder UpdateOrder;
            public int ArrayPosition;
        }

        #endregion

        /// <summary>
        /// CreateInstance assigns this before the first scene loads.
        /// </summary>
        public static JobsManager Instance { get; private set; }

        // Normal update containers;
        private readonly HighSpeedArray<AddRequest> _addList = new HighSpeedArray<AddRequest>(4096);
        /// <summary>
        /// Removals wait here until ExecuteRemoves runs, either in LateUpdate or from
        /// ExecuteAddsRemovesJob.
        /// </summary>
        private readonly HighSpeedArray<RemoveRequest> _removeList = new HighSpeedArray<RemoveRequest>(8192);
        /// <summary>
        /// The first index is the player ID (0 to 3 in every loop here) and the second is the
        /// update order cast to byte. GenericWorkerJob runs each cell in list order.
        /// </summary>
        private readonly HighSpeedArray<IUpdateable>[,] _workerUpdatesArray = new HighSpeedArray<IUpdateable>[4, 70];
        /// <summary>
        /// These are the same cells for transform targets, each with its own TransformAccessArray.
        /// </summary>
        private readonly TransformUpdateEntry[,] _transformUpdatesArray = new TransformUpdateEntry[4, 70];
        /// <summary>
        /// Holds the distinct update-order bytes that have received any target, kept sorted by
        /// ExecuteAdds and emptied by Cleanup.
        /// </summary>
        private readonly List<byte> _workerUpdateIndexes = new List<byte>();

        // Track the vertical position of each update target;
        private readonly Dictionary<IUpdateable, RegisteredPosition> _workerRegister = new Dictionary<IUpdateable, RegisteredPosition>();
        /// <summary>
        /// TransformUpdateEntry.RemoveAt also writes here through Instance to fix the slot of the
        /// target it moved.
        /// </summary>
        private readonly Dictionary<ITransformUpdateable, RegisteredPosition> _transformRegister = new Dictionary<ITransformUpdateable, RegisteredPosition>();

        // Job processing handles;
        private JobHandle _collisionUpdateJobHandle;
        /// <summary>
        /// This is the root of nearly every per-frame chain. FireInitialJobs sets it once between
        /// LateUpdates, after the collision job.
        /// </summary>
        private JobHandle _curvePositionJobHandle;
        /// <summary>
        /// Each handle array has one slot per player, filled by FireJobs with the handle of that
        /// player's latest job for the order.
        /// </summary>
        private readonly JobHandle[] _replayRecorderJobHandle = new JobHandle[4];
        private readonly JobHandle[] _curveSamplerJobHandle = new JobHandle[4];
        private readonly JobHandle[] _curveSamplerToTrackJobHandle = new JobHandle[4];
        private readonly JobHandle[] _trackNodeJobHandle = new JobHandle[4];
        private readonly JobHandle[] _propsJobHandle = new JobHandle[4];
        private readonly JobHandle[] _enemyVisibilityVerifierJobHandle = new JobHandle[4];
        private readonly JobHandle[] _enemyCarJobHandle = new JobHandle[4];
        private readonly JobHandle[] _anotherPlayerCarJobHandle = new JobHandle[4];
        private readonly JobHandle[] _ghostCarJobHandle = new JobHandle[4];
        private readonly JobHandle[] _minimapJobHandle = new JobHandle[4];
        private readonly JobHandle[] _tireBoundsNotifierJobHandle = new JobHandle[4];
        /// <summary>
        /// FireAfterLateUpdateJobs combines each player's final handles into this, and LateUpdate
        /// completes it.
        /// </summary>
        private readonly JobHandle[] _playerUpdateEndJobHandle = new JobHandle[4];
        /// <summary>
        /// FireCollisionDetectionJob completes these before it schedules a new collision update.
        /// </summary>
        private readonly JobHandle[] _collidableJobHandle = new JobHandle[4];
        private readonly JobHandle[] _wheelSpinnerJobHandle = new JobHandle[4];

        /// <summary>
        /// True when the containers are empty since the last Cleanup. Register, RegisterTransform
        /// and ExecuteAdds clear it, and it lets Cleanup(false) return at once.
        /// </summary>
        private bool _isClean = true;
        /// <summary>
        /// Makes the curve position and whatever jobs schedule at most once between LateUpdates,
        /// however often FireInitialJobs is called.
        /// </summary>
        private bool _firedFixedUpdate;
        /// <summary>
        /// Lets LateUpdate wait on the end handles only after FirePerPlayerJobs has run. It is set
        /// whether or not FireJobs actually scheduled anything.
        /// </summary>
        private bool _firedJobs;

        /// <summary>
        /// AddComponent runs Awake immediately, while Instance is still null, so the containers get
        /// built. The assignment follows, and the two proxy objects are parented under the manager.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void CreateInstance() {
            Instance = new GameObject("~JobsManager").AddComponent<JobsManager>();

            GameObject proxy = new GameObject("AfterLateUpdateProxy");
            AfterLateUpdateProxy afterLateUpdateProxy = proxy.AddComponent<AfterLateUpdateProxy>();
            afterLateUpdateProxy.transform.parent = Instance.transform;

            proxy = new GameObject("FixedUpdateProxy");
            FixedUpdateProxy fixedUpdateProxy = proxy.AddComponent<FixedUpdateProxy>();
            fixedUpdateProxy.transform.parent = Instance.transform;
        }

        private static void FlushLog() {
        }

        public static void Log(string msg) {
        }

        public static void Log<T>(string msg, T param1) {
        }

        public static void Log<T1, T2>(string msg, T1 param1, T2 param2) {
        }

        public static void Log<T1, T2, T3>(string msg, T1 param1, T2 param2, T3 param3) {
        }

        public static void Log<T1, T2, T3, T4>(string msg, T1 param1, T2 param2, T3 param3, T4 param4) {
        }

        private static void LogArgs(string msg, params object[] args) {
        }

        /// <summary>
        /// Update orders whose byte value is below 15 accept only player 0, and any other player ID
        /// falls back to 0. A pending removal of the same target is dropped first, so Unregister
        /// followed by Register before the queues run leaves the target registered.
        /// </summary>
        public static void Register(IUpdateable updateable, EUpdateOrder updateOrder, int playerId = 0) {
            if (playerId > 0 && (byte)updateOrder < 15) {
                Debug.LogWarningFormat("[JobsManager::Register] Invalid player Id for {0}! Reverting to 0", updateOrder);
                playerId = 0;
            }

            // Cancel any pending removal of this target;
            Instance._removeList.RemoveAllSwapBack(req => req.Target == updateable);
            Instance._addList.Add(new AddRequest {
                PlayerId = playerId,
                UpdateOrder = updateOrder,
                Target = updateable
            });
            // Marks the containers dirty so the next Cleanup actually clears them.
            Instance._isClean = false;
        }

        /// <summary>
        /// Same flow as Register, but a pending removal is matched on TargetTransform and the
        /// request is applied to the transform grid.
        /// </summary>
        public static void RegisterTransform(ITransformUpdateable updateable, EUpdateOrder updateOrder, int playerId = 0) {
            if (playerId > 0 && (byte)updateOrder < 15) {
                Debug.LogWarningFormat("[JobsManager::Register] Invalid player Id for {0}! Reverting to 0", updateOrder);
                playerId = 0;
            }

            // Cancel any pending removal of this target;
            Instance._removeList.RemoveAllSwapBack(req => req.TargetTransform == updateable);
            Instance._addList.Add(new AddRequest {
                PlayerId = playerId,
                UpdateOrder = updateOrder,
                TargetTransform = updateable
            });
            Instance._isClean = false;
        }

        /// <summary>
        /// Only queues the request, so the target keeps updating until ExecuteRemoves runs. A
        /// target never added is dropped there by TryGetValue.
        /// </summary>
        public static void Unregister(IUpdateable updateable) {
            Instance._removeList.Add(new RemoveRequest(updateable));
        }

        public static void UnregisterTransform(ITransformUpdateable updateable) {
            Instance._removeList.Add(new RemoveRequest(updateable));
        }

        /// <summary>
        /// TimeManager.deltaTime is read when the job executes on the worker, not when it is
        /// scheduled.
        /// </summary>
        private struct CollisionUpdateJob : IJob {
            public void Execute() {
                SplineCollisionManager.Instance.WorkerUpdate(TimeManager.deltaTime);
            }
        }

        /// <summary>
        /// Runs the removal pass on a worker thread, and ExecuteRemoves locks _removeList for that
        /// case.
        /// </summary>
        private struct ExecuteAddsRemovesJob : IJob {
            public void Execute() {
                Instance.ExecuteRemoves();
            }
        }

        /// <summary>
        /// Holds only the two indexes and reads the cell through the static Instance when it
        /// executes. The count is read once, so targets appended during the run are not visited.
        /// </summary>
        private struct GenericWorkerJob : IJob {
            private readonly int _playerId;
            private readonly int _updateOrder;

            public GenericWorkerJob(int playerId, EUpdateOrder updateOrder, int frameNumber) {
                _playerId = playerId;
                _updateOrder = (byte)updateOrder;
            }

            public void Execute() {
                float deltaTime = TimeManager.deltaTime;
                int count = Instance._workerUpdatesArray[_playerId, _updateOrder].Count;
                for (int i = 0; i < count; i++) {
                    Instance._workerUpdatesArray[_playerId, _updateOrder][i].WorkerUpdate(deltaTime);
                }
            }
        }

        /// <summary>
        /// Scheduling over an entry's AccessArray runs Execute once per transform, with the index
        /// matching the same TargetArray slot.
        /// </summary>
        private struct TransformWorkerJob : IJobParallelForTransform {
            private readonly TransformUpdateEntry _targets;

            public TransformWorkerJob(int playerId, EUpdateOrder updateOrder, int frameNumber, TransformUpdateEntry targets) => _targets = targets;

            public void Execute(int index, TransformAccess transform) {
                // Skips indexes past Count so that only live targets run.
                if (index >= _targets.Count) {
                    return;
                }

                float deltaTime = TimeManager.deltaTime;
                _targets.TargetArray[index].WorkerTransformUpdate(deltaTime, transform);
            }
        }

        /// <summary>
        /// A second JobsManager created later finds Instance already set and destroys itself,
        /// leaving the first one's containers in place.
        /// </summary>
        private void Awake() {
            if (Instance != null) {
                DestroyImmediate(this);
                return;
            }

            // Keeps the manager and its registered targets alive across scene loads.
            DontDestroyOnLoad(this);

            // Initialize update containers;
            for (int j = 0; j < _workerUpdatesArray.GetLength(0); j++) {
                for (int i = 0; i < _workerUpdatesArray.GetLength(1); i++) {
                    _workerUpdatesArray[j, i] = new HighSpeedArray<IUpdateable>(2048);
                    _transformUpdatesArray[j, i] = new TransformUpdateEntry(8192);
                }
            }
        }

        /// <summary>
        /// Runs from the render pass. Completing all Collidable handles first guarantees that no
        /// Collidable transform job from the previous after-late-update pass is still running when
        /// the new collision update starts. The collision handle becomes the dependency of the
        /// curve position job.
        /// </summary>
        public void FireCollisionDetectionJob() {
            if (SplineCollisionManager.Instance == null || !StaticData.IsInRace || RRApplication.Instance.Game.HasResultShown || LoadingManager.IsLoadingScene) {
                return;
            }

            for (int i = 0; i < 4; i++) {
                _collidableJobHandle[i].Complete();
            }

            // Fire the super-priority job that updates the collision checks;
            _collisionUpdateJobHandle = new CollisionUpdateJob().Schedule(UpdateableManager.FireExecuteAddsRemovesJob());
            // Flushes the batch so workers start now rather than at the next sync point.
            JobHandle.ScheduleBatchedJobs();
        }

        /// <summary>
        /// Builds both job kinds but schedules only the one the order uses. Orders with no case
        /// here schedule nothing.
        /// </summary>
        private void FireJobs(int player, EUpdateOrder updateOrder) {
            int frameNum = Time.frameCount;
            GenericWorkerJob workerJob = new GenericWorkerJob(player, updateOrder, frameNum);

            var transformUpdates = _transformUpdatesArray[player, (byte)updateOrder];
            TransformWorkerJob transformWorkerJob = new TransformWorkerJob(player, updateOrder, frameNum, transformUpdates);

            // Priority order is critical; don't fiddle with it;
            switch (updateOrder) {
                // Per player, the update tier runs CurvePosition, then CurveSampler, then
                // CurveSamplerToTrack, then TrackNode, then Props. TrackNode and Collidable feed
                // EnemyVisibilityVerifier, which feeds the three car orders.
                case EUpdateOrder.CurveSampler:
                    _curveSamplerJobHandle[player] = workerJob.Schedule(_curvePositionJobHandle);
                    break;

                case EUpdateOrder.CurveSamplerToTrack:
                    _curveSamplerToTrackJobHandle[player] = workerJob.Schedule(_curveSamplerJobHandle[player]);
                    break;

                case EUpdateOrder.TrackNode:
                    // The number of iterations equals the length of the cell's AccessArray.
                    _trackNodeJobHandle[player] = transformWorkerJob.Schedule(transformUpdates.AccessArray, _curveSamplerToTrackJobHandle[player]);
                    break;

                case EUpdateOrder.EnemyVisibilityVerifier:
                    _enemyVisibilityVerifierJobHandle[player] = workerJob.Schedule(JobHandle.CombineDependencies(_trackNodeJobHandle[player], _collidableJobHandle[player]));
                    break;

                case EUpdateOrder.EnemyCars:
                    _enemyCarJobHandle[player] = transformWorkerJob.Schedule(transformUpdates.AccessArray, _enemyVisibilityVerifierJobHandle[player]);
                    break;

                case EUpdateOrder.AnotherPlayerCars:
                    _anotherPlayerCarJobHandle[player] = transformWorkerJob.Schedule(transformUpdates.AccessArray, _enemyVisibilityVerifierJobHandle[player]);
                    break;

                case EUpdateOrder.GhostCar:
                    _ghostCarJobHandle[player] = transformWorkerJob.Schedule(transformUpdates.AccessArray, _enemyVisibilityVerifierJobHandle[player]);
                    break;

                case EUpdateOrder.Props:
                    _propsJobHandle[player] = transformWorkerJob.Schedule(transformUpdates.AccessArray, _trackNodeJobHandle[player]);
                    break;

                case EUpdateOrder.Collidable:
                    // Collidable waits only on the shared curve position handle, not on any
                    // per-player handle.
                    _collidableJobHandle[player] = transformWorkerJob.Schedule(transformUpdates.AccessArray, _curvePositionJobHandle);
                    break;

                case EUpdateOrder.ReplayRecorder:
                    _replayRecorderJobHandle[player] = workerJob.Schedule(_curvePositionJobHandle);
                    break;

                case EUpdateOrder.Minimap:
                    _minimapJobHandle[player] = workerJob.Schedule(_curvePositionJobHandle);
                    break;

                case EUpdateOrder.TireBoundsNotifier:
                    _tireBoundsNotifierJobHandle[player] = workerJob.Schedule(_curvePositionJobHandle);
                    break;

                case EUpdateOrder.WheelSpinner:
                    // This job does not depend on other events;
                    _wheelSpinnerJobHandle[player] = transformWorkerJob.Schedule(transformUpdates.AccessArray);
                    break;
            }
        }

        /// <summary>
        /// Outside a race, or with no collision manager, it does nothing. When results show or a
        /// scene loads it clears the containers instead. The curve position and whatever jobs are
        /// scheduled only on the first call after a LateUpdate, and the flush at the end also sends
        /// out the whatever jobs, which were queued unflushed.
        /// </summary>
        public void FireInitialJobs(bool isFixedUpdate = false) {
            if (SplineCollisionManager.Instance == null || !StaticData.IsInRace) {
                return;
            }

            if (RRApplication.Instance.Game.HasResultShown || LoadingManager.IsLoadingScene) {
                Cleanup(false);
                return;
            }

            Log("FireInitialJobs isFixedUpdate:{0}", isFixedUpdate);

            if (!_firedFixedUpdate) {
                int frameNum = Time.frameCount;
                // Fire the priority job that updates the current spline location;
                GenericWorkerJob curvePositionJob = new GenericWorkerJob(0, EUpdateOrder.CurvePosition, frameNum);
                _curvePositionJobHandle = curvePositionJob.Schedule(_collisionUpdateJobHandle);
                FireWhateverJobs();

                _firedFixedUpdate = true;
            }

            JobHandle.ScheduleBatchedJobs();
        }

        /// <summary>
        /// Schedules the Collidable, EnemyVisibilityVerifier and car orders for all players,
        /// flushing after each order. It then builds each player's end handle. Every per-player
        /// handle is reached either directly or through a dependency: the sampler and TrackNode
        /// jobs are reached through Props, and Collidable and EnemyVisibilityVerifier through the
        /// cars.
        /// </summary>
        public void FireAfterLateUpdateJobs() {
            Log("FireAfterLateUpdateJobs");

            // Tier one job dispatch;
            FireJobs(_afterLateUpdateOrders, true);

            for (int i = 0; i < 4; i++) {
                // Absolute final sync point for all jobs;
                var allJobsGroup1 = JobHandle.CombineDependencies(_enemyCarJobHandle[i], _anotherPlayerCarJobHandle[i], _ghostCarJobHandle[i]);
                var allJobsGroup2 = JobHandle.CombineDependencies(_propsJobHandle[i], _minimapJobHandle[i], _tireBoundsNotifierJobHandle[i]);
                allJobsGroup2 = JobHandle.CombineDependencies(allJobsGroup2, _replayRecorderJobHandle[i], _wheelSpinnerJobHandle[i]);
                _playerUpdateEndJobHandle[i] = JobHandle.CombineDependencies(allJobsGroup1, allJobsGroup2);
            }
        }

        /// <summary>
        /// Called by OnRenderProxy once per frame to start that frame's collision update.
        /// </summary>
        public void FireOnRenderJobs() {
            Log("FireOnRenderJobs");

            FireCollisionDetectionJob();
        }

        /// <summary>
        /// Passing false leaves the batch unflushed, and the caller flushes it.
        /// </summary>
        public void FireWhateverJobs() {
            Log("FireWhateverJobs");

            FireJobs(_whateverUpdateOrders, false);
        }

        /// <summary>
        /// Schedules one job per player for the order, even for empty cells; an empty worker job
        /// loops zero times.
        /// </summary>
        private void FireJobs(EUpdateOrder updateOrder) {
            for (int i = 0; i < 4; i++) {
                FireJobs(i, updateOrder);
            }
        }

        /// <summary>
        /// Unlike the other guards, this one also stops on pause. While paused no handle is
        /// replaced, so later dependencies and completions use the previous handles.
        /// </summary>
        private void FireJobs(EUpdateOrder[] updateOrders, bool scheduleImmediately = true) {
            if (SplineCollisionManager.Instance == null || !StaticData.IsInRace || RRApplication.Instance.Game.HasResultShown || LoadingManager.IsLoadingScene || TimeManager.isPaused) {
                return;
            }

            // Tier job dispatch;
            for (int i = 0; i < updateOrders.Length; i++) {
                var updateOrder = updateOrders[i];

                Log("Schedule jobs for update order {0}", updateOrder);
                FireJobs(updateOrder);

                if (scheduleImmediately) {
                    JobHandle.ScheduleBatchedJobs();
                }
            }
        }

        private void FirePerPlayerJobs() {
            Log("FirePerPlayerJobs");
            // Tier job dispatch;
            FireJobs(_updateOrders);
            _firedJobs = true;
        }

        /// <summary>
        /// Applies queued adds outside LateUpdate, and only while a race is running.
        /// </summary>
        public void ExecuteFixedUpdate() {
            if (SplineCollisionManager.Instance == null || !StaticData.IsInRace || RRApplication.Instance.Game.HasResultShown || LoadingManager.IsLoadingScene) {
                return;
            }

            Log("*** FixedUpdate ***");
            ExecuteAdds();
        }

        /// <summary>
        /// FireInitialJobs must come first because the per-player chains depend on the curve
        /// position handle it sets. In the reverse order, those chains would chain to the previous
        /// frame's handle.
        /// </summary>
        public void UpdateAfterUpdateableManager() {
            // If the collision manager doesn't exist, the scene is invalid;
            if (SplineCollisionManager.Instance == null || !StaticData.IsInRace) {
                return;
            }

            if (RRApplication.Instance.Game.HasResultShown || LoadingManager.IsLoadingScene) {
                Cleanup();
                return;
            }

            Log("*** Update ***");
            FireInitialJobs(true);
            FirePerPlayerJobs();
        }

        /// <summary>
        /// The end handles are completed before ExecuteAdds and ExecuteRemoves change cells that
        /// running jobs iterate. Resetting _firedFixedUpdate lets the next frame schedule the curve
        /// position job again. This runs whether or not a race is active.
        /// </summary>
        private void LateUpdate() {
            Log("*** LateUpdate (JobsManager) ***");
            if (_firedJobs) {
                _firedJobs = false;
                for (int i = 0; i < 4; i++) {
                    Log("Wait for completion of jobs for player {0}", i);
                    _playerUpdateEndJobHandle[i].Complete();
                }
            }

            ExecuteAdds();
            ExecuteRemoves();

            _firedFixedUpdate = false;

            FlushLog();
        }

        /// <summary>
        /// Each request is appended to its cell, and the resulting index (Count - 1) is recorded in
        /// the matching register. The order byte is added to _workerUpdateIndexes only when new,
        /// and the list is re-sorted each time. For example, adding orders 12 and then 3 yields [3,
        /// 12].
        /// </summary>
        private void ExecuteAdds() {
            Log("ExecuteAdds");

            for (int i = 0; i < _addList.Count; i++) {
                _isClean = false;

                int playerId = _addList[i].PlayerId;
                byte updateOrder = (byte)_addList[i].UpdateOrder;

                if (_addList[i].Target != null) {
                    HighSpeedArray<IUpdateable> list = _workerUpdatesArray[playerId, updateOrder];
                    list.Add(_addList[i].Target);

                    int index = list.Count - 1;

                    _workerRegister[_addList[i].Target] = new RegisteredPosition {
                        PlayerId = playerId,
                        UpdateOrder = _addList[i].UpdateOrder,
                        ArrayPosition = index
                    };
                }
                else if (_addList[i].TargetTransform != null) {
                    TransformUpdateEntry entry = _transformUpdatesArray[playerId, updateOrder];
                    int index = entry.Add(_addList[i].TargetTransform);

                    _transformRegister[_addList[i].TargetTransform] = new RegisteredPosition {
                        PlayerId = playerId,
                        UpdateOrder = _addList[i].UpdateOrder,
                        ArrayPosition = index
                    };
                }

                if (!_workerUpdateIndexes.Contains(updateOrder)) {
                    _workerUpdateIndexes.Add(updateOrder);
                    _workerUpdateIndexes.Sort();
                }
            }

            _addList.Clear();
        }

        /// <summary>
        /// Works through the queue under a lock, because this runs both from LateUpdate and from a
        /// worker job.
        /// </summary>
        private void ExecuteRemoves() {
            Log("ExecuteRemoves count:{0}", _removeList.Count);
            if (_removeList.Count > 0) {
                lock (_removeList) {
                    for (int i = 0; i < _removeList.Count; i++) {
                        if (_removeList[i].Target != null) {
                            // For a cell [A, B, C, D], removing B at index 1 moves D into index 1
                            // and leaves Count at 3, so D's register entry is rewritten to 1.
                            // Removing D at index 3 leaves no item there, so nothing is updated.
                            if (_workerRegister.TryGetValue(_removeList[i].Target, out RegisteredPosition regPos)) {
                                var list = _workerUpdatesArray[regPos.PlayerId, (byte)regPos.UpdateOrder];

                                // Back swap method does not preserve descending order upon removals. Adding is assumed to be in descending order. Do not use back swap on lists that are supposed to be consistent;
                                list.RemoveAtSwapBack(regPos.ArrayPosition);

                                _workerRegister.Remove(_removeList[i].Target);

                                // If there is still another element in this position, update data;
                                if (regPos.ArrayPosition < list.Count) {
                                    var movedItem = list[regPos.ArrayPosition];
                                    RegisteredPosition regPos2 = Instance._workerRegister[movedItem];
                                    regPos2.ArrayPosition = regPos.ArrayPosition;

                                    Instance._workerRegister[movedItem] = regPos2;
                                }
                            }
                        }

                        if (_removeList[i].TargetTransform != null) {
                            if (_transformRegister.TryGetValue(_removeList[i].TargetTransform, out RegisteredPosition regPos)) {
                                var t = _transformUpdatesArray[regPos.PlayerId, (byte)regPos.UpdateOrder];
                                // RemoveAt updates the moved target's entry itself, before this
                                // target's own entry is removed.
                                t.RemoveAt(regPos.ArrayPosition);

                                _transformRegister.Remove(_removeList[i].TargetTransform);
                            }
                        }
                    }

                    _removeList.Clear();
                }
            }
        }

        /// <summary>
        /// With dispose false, it returns early when nothing changed since the last clear.
        /// Otherwise it empties every cell, queue and register. Transform entries are reallocated
        /// on a plain clear and only released when dispose is true.
        /// </summary>
        private void Cleanup(bool dispose = false) {
            if (_isClean && !dispose) {
                return;
            }

            _workerUpdateIndexes.Clear();

            for (int j = 0; j < _workerUpdatesArray.GetLength(0); j++) {
                for (int i = 0; i < _workerUpdatesArray.GetLength(1); i++) {
                    _workerUpdatesArray[j, i].Clear();

                    if (_transformUpdatesArray == null) {
                        continue;
                    }

                    TransformUpdateEntry entry = _transformUpdatesArray[j, i];
                    if (entry != null) {
                        if (dispose) {
                            _transformUpdatesArray[j, i].Dispose();
                        }
                        else {
                            _transformUpdatesArray[j, i].Clear();
                        }
                    }
                }
            }

            _addList.Clear();
            _removeList.Clear();
            _workerRegister.Clear();
            _transformRegister.Clear();

            _isClean = true;
        }

        /// <summary>
        /// Passing true bypasses the _isClean shortcut, so the native transform arrays are always
        /// released on quit.
        /// </summary>
        private void OnApplicationQuit() {
            Cleanup(true);
        }
    }
}
