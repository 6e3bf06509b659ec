#if UNITY_EDITOR

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Branevia.HorizonChase.Replay;
using UnityEngine;

namespace Branevia.HorizonChase.Common.Math.Test
{
    // This class compares a generated approximation with a over-sampled linear interpolation
    // of a given curve
    public class ErrorBasedCurveTest : MonoBehaviour
    {
         public float MaxError = 0.1f;
        public ErrorBasedCurve.ESamplingMode SamplingMode;
        public LineRenderer OriginalCurveRenderer;
        public LineRenderer SampledCurveRenderer;
        public LineRenderer SampledCurvePoints;

        // only a raw byte array is expected in the replay file
        private sealed class ByteArrayBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(byte[]).FullName)
                    return typeof(byte[]);

                throw new SerializationException("Unexpected type in replay file: " + typeName);
            }
        }

        private ReplayData LoadReplayData()
        {
            try
            {
                // Load track bank
                string filePath = Path.Combine(Application.streamingAssetsPath, "Replays/v2/amritsar_golden_temple_01.replay");

                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new ByteArrayBinder();
                    byte[] dataArray = (byte[])bf.Deserialize(fs);
                    return ReplaySerializer.GetDeserialize(dataArray);
                }
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError(e);
                return null;
            }
        }

        private void RenderCurve(LineRenderer lineRenderer, List<float> times, List<float> values)
        {
            List<Vector3> points = new List<Vector3>();
            for (int i = 0; i < times.Count; i++)
            {
                points.Add(new Vector3(times[i], values[i], 0f));
            }

            lineRenderer.positionCount = points.Count;
            lineRenderer.SetPositions(points.ToArray());
        }


        private void RenderCurve(LineRenderer lineRenderer, ErrorBasedCurve curve, float start, float end, float dt)
        {
            List<Vector3> points = new List<Vector3>();
            for (float i = start; i <= end; i += dt)
            {
                points.Add(new Vector3(i, curve.Evaluate(i), 0f));
            }

            lineRenderer.positionCount = points.Count;
            lineRenderer.SetPositions(points.ToArray());
        }

        private void OnEnable()
        {
            // create a "original curve"
            ReplayData data = LoadReplayData();
            List<float> oTimes = data.Sample.Select(sample => sample.Time).ToList();
            List<float> oValues = data.Sample.Select(sample => sample.Distance).ToList();

            // create an approximation (path must be ordered by time)
            ErrorBasedCurve curve = new ErrorBasedCurve { SamplingMode = SamplingMode };
            for( int i = 0; i < oTimes.Count; i++ )
                curve.AddPoint(oTimes[i], oValues[i]);

            Stopwatch watch = Stopwatch.StartNew();
            curve.Compress(MaxError);
            watch.Stop();
            curve.PreProcess();

            // compute the max error
            float maxError = 0.0f;
            float maxErroTime = -1f;
            for (int t = 0; t < oTimes.Count; t++)
            {
                float originalValue = oValues[t];
                float curveValue = curve.Evaluate(oTimes[t]);
                float error = Mathf.Abs(originalValue - curveValue);
                if (error > maxError)
                {
                    maxErroTime = oTimes[t];
                    maxError = error;
                }
            }

            UnityEngine.Debug.LogFormat(
                "------------ RESULTS ------------\n  Before: {0} samples\n  After: {1} samples\n  Sampling Mode: {2}\n  Desired Max Error: {3}\n  Actual Max Error: {4} at time = {5}\n  Compression time: {6} ms\n",
                oTimes.Count, curve.SampleCount, SamplingMode, MaxError, maxError, maxErroTime,
                watch.Elapsed.TotalMilliseconds);

            UnityEngine.Debug.Log(curve.DumpData());

            if (OriginalCurveRenderer != null)
            {
                RenderCurve(OriginalCurveRenderer, oTimes, oValues);
            }

            if (SampledCurvePoints != null)
            {
                RenderCurve(SampledCurvePoints, curve.GetTimes(), curve.GetValues());
            }

            if (SampledCurveRenderer != null)
            {
                RenderCurve(SampledCurveRenderer, curve, oTimes[0], oTimes[oTimes.Count - 1], 0.01f);
            }
        }
    }
}
#endif
