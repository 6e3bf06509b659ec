/*
 * Drives per-frame callbacks for registered IUpdateable objects from one hidden GameObject created
 * on the first registration. Objects for main update, fixed update and late update are added
 * directly, once each. Objects for other modes are queued with a thread id and update order and
 * move into a two-dimensional grid of worker lists only when the add/remove job runs. Removals
 * always wait for that job, which a caller schedules through FireExecuteAddsRemovesJob and which
 * applies adds before removes. Update and LateUpdate stop dispatching once the race result is
 * shown or, after StartWorkers, while a scene is loading; FixedUpdate has no such check.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Branevia.HorizonChase.Jobs;
using Branevia.HorizonChase.Model.Game;
using Branevia.Patterns.Array;
using Unity.Jobs;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Branevia.HorizonChase.Manager
{
	public class UpdateableManager : MonoBehaviour
	{
		/// <summary>
		/// First dimension of the worker grid; the second, 70, is the number of update-order slots,
		/// indexed by the EUpdateOrder value cast to byte.
		/// </summary>
		private const int _numWorkerThreads = 4;
		private static UpdateableManager _instance;
		private float _deltaTime;
		private readonly HighSpeedArray<IUpdateable> _mainUpdate = new HighSpeedArray<IUpdateable>(1024);

		private readonly HighSpeedArray<IUpdateable> _mainFixedUpdate = new HighSpeedArray<IUpdateable>(1024);

		private readonly HighSpeedArray<IUpdateable> _mainLateUpdate = new HighSpeedArray<IUpdateable>(4096);
		private readonly HighSpeedArray<IUpdateable>[,] _workerUpdatesArray = new HighSpeedArray<IUpdateable>[_numWorkerThreads, 70];
		/// <summary>
		/// Sorted list of order slots that hold at least one entry on some thread, so removals scan
		/// only occupied slots.
		/// </summary>
		private readonly List<byte> _workerUpdateIndexes = new List<byte>();
		private readonly HighSpeedArray<AddRequest> _addList = new HighSpeedArray<AddRequest>(4096);

		/// <summary>
		/// A set, so unregistering the same object twice before the job runs removes it once.
		/// </summary>
		private readonly HashSet<IUpdateable> _removeList = new HashSet<IUpdateable>();

		public static bool IsStarted { get; private set; }

		/// <summary>
		/// Runs on a job worker through the static instance, so _instance must still be set when it
		/// executes; both methods share locks with Register and Unregister.
		/// </summary>
		private struct ExecuteAddsRemovesJob : IJob
		{
			public void Execute()
			{
				_instance.ExecuteAdds();
				_instance.ExecuteRemoves();
			}
		}

		public static void Register(IUpdateable updateable, EUpdateMode updateMode,
			EUpdateOrder updateOrder = default(EUpdateOrder), int threadId = 0)
		{
			if (_instance == null)
			{
				_instance = new GameObject("~TrackObjectMovementManager").AddComponent<UpdateableManager>();
			}

			//* Check and remove from remove request
			lock (_instance._removeList)
			{
				// Drops a pending removal so an unregister followed by a register in the same
				// frame leaves the object registered; AddOnce keeps it in its list only once.
				_instance._removeList.Remove(updateable);
			}

			// Registration with any other mode is queued; the worker lists are filled only from
			// the add queue.
			switch (updateMode)
			{
				case EUpdateMode.MainUpdate:
					AddOnce(_instance._mainUpdate, updateable);
					break;

				case EUpdateMode.MainFixedUpdate:
					AddOnce(_instance._mainFixedUpdate, updateable);
					break;

				case EUpdateMode.MainLateUpdate:
					AddOnce(_instance._mainLateUpdate, updateable);
					break;

				default:
					lock (_instance._addList)
					{
						_instance._addList.Add(new AddRequest
						{
							ThreadId = threadId, UpdateOrder = updateOrder, Target = updateable
						});
					}
					break;
			}
		}

		/// <summary>
		/// Only queues the object, which keeps receiving callbacks until the add/remove job runs.
		/// </summary>
		public static void Unregister(IUpdateable updateable)
		{
			//* Do not unregister things after the instance is dead
			if (_instance == null)
				return;

			lock (_instance._removeList)
			{
				_instance._removeList.Add(updateable);
			}
		}

		private bool CheckRaceEnded()
		{
			// && binds tighter than ||, so loading stops updates only after StartWorkers, while a
			// shown result stops them at any time.
			return RRApplication.Instance.Game.HasResultShown || IsStarted && LoadingManager.IsLoadingScene;
		}

		/// <summary>
		/// Does nothing unless StartWorkers was called. _instance is cleared at once while Destroy
		/// takes effect later in the frame, so a Register call right after creates a fresh manager.
		/// </summary>
		public static void Cleanup()
		{
			if (_instance == null || !IsStarted)
				return;

			IsStarted = false;

			Destroy(_instance.gameObject);

			_instance = null;
		}

		/// <summary>
		/// Allocates every worker slot up front: 4 threads times 70 orders gives 280 arrays, each
		/// with capacity 2048.
		/// </summary>
		private void Awake()
		{
			for (var i = 0; i < _numWorkerThreads; i++)
			{
				for (var j = 0; j < _workerUpdatesArray.GetLength(1); j++)
				{
					_workerUpdatesArray[i, j] = new HighSpeedArray<IUpdateable>(2048);
				}
			}
		}

		public static void StartWorkers()
		{
			IsStarted = true;
		}

		private void FixedUpdate()
		{
			//*call main fixed updates
			int mainFixedUpdateCount = _mainFixedUpdate.Count;
			var mainFixedUpdateArr = _mainFixedUpdate;

			for (var j = 0; j < mainFixedUpdateCount; j++)
			{
				mainFixedUpdateArr[j].MainFixedUpdate();
			}
		}

		private void Update()
		{
			// Fired before the race-ended check, so initial jobs still start during loading or on
			// the results screen.
			JobsManager.Instance.FireInitialJobs();

			if (this.CheckRaceEnded())
				return;

			// Cached so every worker update in this frame receives the same delta.
			_deltaTime = TimeManager.deltaTime;
			TimeManager.frameCount = Time.frameCount;

			//call main loop updates
			int mainUpdateCount = _mainUpdate.Count;
			var mainUpdateArr = _mainUpdate;

			for (var j = 0; j < mainUpdateCount; j++)
				mainUpdateArr[j].MainUpdate();

			JobsManager.Instance.UpdateAfterUpdateableManager();

			//call worker updates
			for (int i = 0; i < _workerUpdatesArray.GetLength(1); i++)
			{
				for (int j = 0; j < _numWorkerThreads; j++)
				{
					for (int k = 0; k < _workerUpdatesArray[j, i].Count; k++)
					{
						_workerUpdatesArray[j, i][k].WorkerUpdate(_deltaTime);
					}
				}
			}
		}

		private void LateUpdate()
		{
			if (CheckRaceEnded()) return;

			JobsManager.Log("*** LateUpdate (UpdateableManager) ***");

			//call main loop late updates
			int lateUpdateCount = _mainLateUpdate.Count;
			var mainLateUpdateArr = _mainLateUpdate;

			for (var j = 0; j < lateUpdateCount; j++)
				mainLateUpdateArr[j].MainLateUpdate();
		}

		/// <summary>
		/// The caller gets the handle to complete or chain the job; nothing here waits on it.
		/// </summary>
		public static JobHandle FireExecuteAddsRemovesJob()
		{
			return new ExecuteAddsRemovesJob().Schedule();
		}

		private void ExecuteAdds()
		{
			lock (_workerUpdatesArray)
			{
				lock (_instance._addList)
				{
					for (int i = 0; i < _addList.Count; i++)
					{
						int threadId = _addList[i].ThreadId;
						// The order value becomes the slot index, so it must be below 70, and
						// ThreadId must be below 4.
						byte updateOrderAsByte = (byte) _addList[i].UpdateOrder;
						IUpdateable updateable = _addList[i].Target;
						_instance._workerUpdatesArray[threadId, updateOrderAsByte].Add(updateable);

						// Keeps the index list sorted and free of duplicates whenever a new slot
						// becomes occupied.
						if (!_instance._workerUpdateIndexes.Contains(updateOrderAsByte))
						{
							_instance._workerUpdateIndexes.Add(updateOrderAsByte);
							_instance._workerUpdateIndexes.Sort();
						}
					}

					_addList.Clear();
				}
			}
		}

		private void ExecuteRemoves()
		{
			//* lock worker thread array and remove IUpdateable from collection
			lock (_workerUpdatesArray)
			{
				lock (_instance._removeList)
				{
					if (_removeList.Count > 0)
					{
						foreach (IUpdateable updateable in _removeList)
						{
							//* main loop remove
							_mainUpdate.RemoveSwapBack(updateable);
							_mainFixedUpdate.RemoveSwapBack(updateable);
							_mainLateUpdate.RemoveSwapBack(updateable);

							//* worker loop remove
							for (int j = 0; j < _numWorkerThreads; j++)
							{
								// Scans occupied slots from the highest order down.
								for (int k = _workerUpdateIndexes.Count - 1; k >= 0; --k)
								{
									int updateIndex = _workerUpdateIndexes[k];

									if (_workerUpdatesArray[j, updateIndex].RemoveSwapBack(updateable))
									{
										if (IsWorkerSlotEmpty(updateIndex))
										{
											// A slot empty on every thread is dropped from the index
											// list, and the scan for this thread stops at the first match.
											_workerUpdateIndexes.RemoveAt(k);
										}

										break;
									}
								}
							}
						}

						_removeList.Clear();
					}
				}
			}
		}

		/// <summary>
		/// Linear scan by reference, so each add takes time proportional to the list length.
		/// </summary>
		private static void AddOnce(HighSpeedArray<IUpdateable> list, IUpdateable updateable)
		{
			for (var i = 0; i < list.Count; i++)
			{
				if (list[i] == updateable)
					return;
			}

			list.Add(updateable);
		}

		/// <summary>
		/// True only when no thread has an entry in the given order slot.
		/// </summary>
		private bool IsWorkerSlotEmpty(int updateIndex)
		{
			for (int t = 0; t < _numWorkerThreads; t++)
			{
				if (_workerUpdatesArray[t, updateIndex].Count > 0)
					return false;
			}

			return true;
		}

		private struct AddRequest
		{
			public int ThreadId;
			public EUpdateOrder UpdateOrder;
			public IUpdateable Target;
		}
	}
}
