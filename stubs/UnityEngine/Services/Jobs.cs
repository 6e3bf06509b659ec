// Stand-in for Unity's job system (Unity.Jobs, UnityEngine.Jobs, Unity.Collections): jobs run at once, on the scheduling thread.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Jobs;

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }
}

namespace Unity.Jobs
{
    public interface IJob { void Execute(); }

    /// <summary>Every job has finished by the time Schedule returns, so a handle is always complete.</summary>
    public struct JobHandle
    {
        public bool IsCompleted => true;
        public void Complete() { }
        public static void ScheduleBatchedJobs() { }
        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1) => default;
        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1, JobHandle job2) => default;
    }

    public static class IJobExtensions
    {
        /// <summary>Runs the job now; its dependencies already ran when they were scheduled.</summary>
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            try { jobData.Execute(); }
            catch (Exception e) { Debug.LogException(e); }
            return default;
        }

        public static void Run<T>(this T jobData) where T : struct, IJob => jobData.Execute();
    }
}

namespace UnityEngine.Jobs
{
    public interface IJobParallelForTransform { void Execute(int index, TransformAccess transform); }

    /// <summary>A transform as a job sees it; reads and writes go straight to the Transform.</summary>
    public struct TransformAccess
    {
        readonly Transform _transform;
        internal TransformAccess(Transform transform) { _transform = transform; }

        public Vector3 position { get => _transform.position; set => _transform.position = value; }
        public Quaternion rotation { get => _transform.rotation; set => _transform.rotation = value; }
        public Vector3 localPosition { get => _transform.localPosition; set => _transform.localPosition = value; }
        public Quaternion localRotation { get => _transform.localRotation; set => _transform.localRotation = value; }
        public Vector3 localScale { get => _transform.localScale; set => _transform.localScale = value; }
    }

    /// <summary>Copies share one list of transforms, like the engine's native array.</summary>
    public struct TransformAccessArray : IDisposable
    {
        sealed class Data { public readonly List<Transform> Transforms = new List<Transform>(); public bool Disposed; }

        Data _data;

        public TransformAccessArray(int capacity, int desiredJobCount = -1) { _data = new Data(); }

        public bool isCreated => _data != null && !_data.Disposed;
        public int length => Live.Transforms.Count;
        public Transform this[int index] { get => Live.Transforms[index]; set => Live.Transforms[index] = value; }

        public void Add(Transform transform) => Live.Transforms.Add(transform);

        public void RemoveAtSwapBack(int index)
        {
            var list = Live.Transforms;
            list[index] = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
        }

        public void Dispose() { Live.Disposed = true; }

        Data Live => isCreated ? _data : throw new ObjectDisposedException(nameof(TransformAccessArray));
    }

    public static class IJobParallelForTransformExtensions
    {
        /// <summary>Runs Execute for each transform in order, now; destroyed transforms are skipped.</summary>
        public static Unity.Jobs.JobHandle Schedule<T>(this T jobData, TransformAccessArray transforms, Unity.Jobs.JobHandle dependsOn = default)
            where T : struct, IJobParallelForTransform
        {
            for (int i = 0; i < transforms.length; i++)
            {
                var transform = transforms[i];
                if (transform == null) continue;
                try { jobData.Execute(i, new TransformAccess(transform)); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return default;
        }
    }
}
