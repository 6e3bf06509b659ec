/*
 * Builds a curve from time-ordered (time, value) samples, drops samples that can be rebuilt within
 * an error bound, and evaluates it by linear, quadratic or Unity AnimationCurve interpolation
 * between neighbouring samples. AddPoint appends samples and stores on each one a slope taken from
 * its neighbour. Compress keeps the fewest anchors it can find by growing each segment greedily,
 * calling PreProcess on every trial segment. PreProcess() must then run over the final list so
 * that Quadratic and AnimationCurve segments hold coefficients for their kept ends. Evaluate(time)
 * keeps a cursor between calls, so rising times walk forward without rescanning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Branevia.HorizonChase.Common.Math
{
    [Serializable]
    public struct ErrorBasedCurve
    {
        /// <summary>
        /// Chooses both what PreProcess stores for a segment and how Evaluate interpolates inside
        /// it.
        /// </summary>
        public enum ESamplingMode
        {
            Linear,
            Quadratic,
            AnimationCurve
        }

        /// <summary>
        /// Speed is the slope toward the next sample, and the last sample repeats the slope of the
        /// segment on its left. QuadA to QuadC and UnityCurve describe the segment that starts at
        /// this sample and are filled only by PreProcess.
        /// </summary>
        private struct Sample
        {
            public float Time;
            public float Value;
            public float Speed;
            [NonSerialized] public float QuadA;
            [NonSerialized] public float QuadB;
            [NonSerialized] public float QuadC;
            [NonSerialized] public AnimationCurve UnityCurve;
        }

        private List<Sample> _points;
        /// <summary>
        /// Index of the first sample whose time is later than the last time passed to Evaluate;
        /// Compress resets it because indices change.
        /// </summary>
        private int _currentSampleIndex;

        public int SampleCount
        {
            get { return _points.Count; }
        }

        public List<float> GetTimes()
        {
            return _points.Select(point => point.Time).ToList();
        }

        public List<float> GetValues()
        {
            return _points.Select(point => point.Value).ToList();
        }

        public string DumpData()
        {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < _points.Count; i++)
            {
                b.AppendFormat("point {0}   time:{1} value:{2} speed:{3} deltaValue:{4}\n", i, _points[i].Time, _points[i].Value,
                    _points[i].Speed, i > 0 ? _points[i].Value - _points[i-1].Value : 0f);
            }
            return b.ToString();
        }

        public ESamplingMode SamplingMode;

        /// <summary>
        /// Example: adding (0,0) then (2,4) gives both samples speed (4-0)/(2-0)=2; adding (3,4)
        /// next sets the speed of (2,4) to 0 and gives the new sample 0 as well.
        /// </summary>
        public void AddPoint(float time, float value)
        {
            if (_points == null)
            {
                _points = new List<Sample>();
            }

            Sample p = new Sample
            {
                Time = time,
                Value = value,
            };

            // compute speed (if there were previous points, the speed is assumed to be constant between them)
            if (_points.Count > 0)
            {
                Sample last = _points[_points.Count - 1];
                // Keeping times strictly increasing is what Evaluate's forward scan and the
                // divisions by time differences here and in PreProcess rely on.
                if (p.Time <= last.Time)
                {
                    // ignore an unordered steps or repetition
                    return;
                }

                last.Speed = (p.Value - last.Value) / (p.Time - last.Time);
                p.Speed = last.Speed;
                // Sample is a struct, so the updated copy must be written back into the list.
                _points[_points.Count - 1] = last;
            }

            _points.Add(p);
        }

        /// <summary>
        /// Needs at least one sample. Example in Linear mode with maxError 0.1, times 0..4 and
        /// values 0,1,2,3,10: segments 0-1, 0-2 and 0-3 fit exactly, 0-4 predicts 2.5 at t=1 (error
        /// 1.5), so index 3 is kept and becomes the next anchor, then 4 is kept; the result is
        /// samples 0, 3 and 4. Kept samples retain the Speed values computed from their original
        /// neighbours.
        /// </summary>
        public void Compress(float maxError)
        {
            // compression
            List<Sample> newPoints = new List<Sample>();

            int i = 0;
            newPoints.Add(_points[0]);
            while (i < _points.Count - 1)
            {
                int k = i + 1;
                for (; k < _points.Count; k++)
                {
                    // compute the new point values
                    PreProcess(i, k);

                    // sweep the test points between the lines formed with i and k
                    bool stop = false;
                    for (int j = i + 1; j < k; j++)
                    {

                        // Uses the coefficients PreProcess(i, k) just wrote into sample i, which
                        // is why PreProcess runs before this sweep.
                        float curveValue = Evaluate(i, k, _points[j].Time);
                        float error = Mathf.Abs(curveValue - _points[j].Value);

                        if (error > maxError)
                        {
                            stop = true;
                            break;
                        }
                    }
                    if (stop)
                        break;
                }

                // k-1 is the farthest end whose interior points all stayed within maxError; k =
                // i+1 has no interior points and always passes, so i advances on each pass.
                newPoints.Add(_points[k-1]);

                i = k-1;
            }

            _points = newPoints;
            _currentSampleIndex = 0;
        }

        /// <summary>
        /// After Compress each kept sample still holds coefficients from its last trial segment,
        /// which may reach past the kept end, so this rebuilds them for every adjacent pair.
        /// </summary>
        public void PreProcess()
        {
            for (int i = 0; i < _points.Count - 1; i++)
            {
                PreProcess(i, i + 1);
            }
        }

        /// <summary>
        /// Quadratic fits x(t) = a t² + b t + c through both end values, with a chosen so the
        /// derivative changes by v1 - v0 across the segment. Example: (t0,x0,v0) = (0,0,0) and
        /// (t1,x1,v1) = (2,4,4) give a = 1, b = 0, c = 0, so x = t². Coefficients use absolute time
        /// and are computed in double before being stored as float.
        /// </summary>
        public void PreProcess(int leftIndex, int rightIndex)
        {
            // pre-compute some stuff
            Sample left = _points[leftIndex];
            Sample right = _points[rightIndex];

            if (SamplingMode == ESamplingMode.Quadratic)
            {
                double t0, x0, v0;
                double t1, x1, v1;

                t0 = left.Time;
                x0 = left.Value;
                v0 = left.Speed;
                t1 = right.Time;
                x1 = right.Value;
                v1 = right.Speed;

                double a = 0.5 * (v1 - v0) / (t1 - t0);
                double b = (x1 - a * t1 * t1 - x0 + a * t0 * t0) / (t1 - t0);
                double c = x1 - a * t1 * t1 - b * t1;

                left.QuadA = (float)a;
                left.QuadB = (float)b;
                left.QuadC = (float)c;
            }
            else if (SamplingMode == ESamplingMode.AnimationCurve)
            {
                // Two keys whose in and out tangents are the sample speeds, so Unity interpolates
                // between the two values with those slopes. Linear mode stores nothing.
                left.UnityCurve = new AnimationCurve(new Keyframe(left.Time, left.Value, left.Speed, left.Speed),
                    new Keyframe(right.Time, right.Value, right.Speed, right.Speed));
            }

            _points[leftIndex] = left;
            _points[rightIndex] = right;
        }

        /// <summary>
        /// Returns 0 with no samples and clamps to the first or last value outside the time range.
        /// Example with times 0, 1, 2 and time 1.5: the cursor stops at index 2 and segment 1-2 is
        /// evaluated.
        /// </summary>
        public float Evaluate(float time)
        {
            if (_points.Count == 0)
                return 0;

            if (_points.Count < 2 || time <= _points[0].Time)
                return _points[0].Value;
            if (time >= _points[_points.Count - 1].Time)
                return _points[_points.Count - 1].Value;

            // Any time earlier than the cursor sample restarts the scan from index 0, so
            // decreasing times cost a linear scan; the loop below always stops because time is
            // below the last sample's time.
            if (_points[_currentSampleIndex].Time > time)
            {
                _currentSampleIndex = 0;
            }

            while (_points[_currentSampleIndex].Time <= time)
            {
                _currentSampleIndex++;
            }

            return Evaluate(_currentSampleIndex - 1, _currentSampleIndex, time);
        }

        private float Evaluate(int leftIndex, int rightIndex, float time)
        {
            // pre-compute some stuff
            Sample left = _points[leftIndex];
            Sample right = _points[rightIndex];

            // InverseLerp clamps to 0..1 and feeds only Linear mode; the other modes take absolute
            // time because their coefficients and keys are expressed in it.
            float lerp = Mathf.InverseLerp(left.Time, right.Time, time);

            switch (SamplingMode)
            {
                case ESamplingMode.Linear:
                    return Mathf.Lerp(left.Value, right.Value, lerp);

                case ESamplingMode.Quadratic:
                {
                    return left.QuadA * time * time + left.QuadB * time + left.QuadC;
                }
                case ESamplingMode.AnimationCurve:
                {
                    return left.UnityCurve.Evaluate(time);
                }
            }

            // Reached only for a mode value outside the enum.
            return left.Value;
        }
    }
}
