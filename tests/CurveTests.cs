using System;
using System.Linq;
using Branevia.HorizonChase.Common.Math;
using Branevia.HorizonChase.Jobs;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The game's curve code on the engine's math: the replay compressor's error-bounded curve, the track spline bake and the
// samplers that read it, and the line smoother.
public class CurveTests
{
    /// <summary>A car standing at a percent of the baked track, as the race's curve position would report it.</summary>
    class CurveFollower : MonoBehaviour, ICurveEvaluator
    {
        public BakedCurve Curve;
        public float Percent;
        public Vector3 GetPointAtCurvePercentOffset(float offset) => Curve.GetPositionAt(Percent + offset);
        public Vector3 GetTangentAtCurvePercentOffset(float offset) => Curve.GetTangentAt(Percent + offset);
        public Transform GetTransform() => transform;
        public float GetCurrentPercent() => Percent;
        public float GetCurrentDistanceTravelled() => Percent * Curve.CalculateLinearLength();
        public GhostCar ReferenceCar => null;
        public bool IsInitialized => true;
        public Vector3 ObjectToMovePosition => Curve.GetPositionAt(Percent);
        public Vector3 ObjectToMoveForward => Curve.GetTangentAt(Percent);
    }

    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.02f) =>
        Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"expected {expected}, got {actual}");

    [Theory]
    [InlineData(ErrorBasedCurve.ESamplingMode.Linear)]
    [InlineData(ErrorBasedCurve.ESamplingMode.Quadratic)]
    [InlineData(ErrorBasedCurve.ESamplingMode.AnimationCurve)]
    public void ReplayDistanceCompressesAndRestoresWithinTheErrorBound(ErrorBasedCurve.ESamplingMode mode)
    {
        // A 30 s replay sampled at 30 Hz: the car speeds up, brakes into a corner and speeds up again.
        float[] times = Enumerable.Range(0, 900).Select(i => i / 30f).ToArray();
        float[] distances = times.Select(t => 2f * t * t + 40f * t - 60f * Mathf.Sin(t / 3f) + (t > 12f ? 0.3f * (t - 12f) * (t - 12f) : 0f)).ToArray();
        const float maxError = 0.35f;
        var curve = new ErrorBasedCurve { SamplingMode = mode };
        for (int i = 0; i < times.Length; i++) curve.AddPoint(times[i], distances[i]);
        curve.AddPoint(times[5], 0f); // out of order: ignored

        curve.Compress(maxError);
        curve.PreProcess();

        Assert.InRange(curve.SampleCount, 2, times.Length / 5);
        Assert.Equal(times[0], curve.GetTimes()[0]);
        Assert.Equal(times[times.Length - 1], curve.GetTimes().Last());
        for (int i = 0; i < times.Length; i++)
            Assert.True(Math.Abs(curve.Evaluate(times[i]) - distances[i]) <= maxError + 1e-3f, $"{mode} at {times[i]}: {curve.Evaluate(times[i])} vs {distances[i]}");
        // Before the start and past the end the curve holds its end values; a query back in time rewinds.
        Assert.Equal(distances[0], curve.Evaluate(-1f));
        Assert.Equal(distances.Last(), curve.Evaluate(100f));
        Assert.True(Math.Abs(curve.Evaluate(times[300]) - distances[300]) <= maxError + 1e-3f);
    }

    [Fact]
    public void TrackSplineBakesIntoALoopThatSamplersReadAtKnownPoints()
    {
        Fresh.Start();
        PlayerLoop.RunInitializers(typeof(JobsManager).Assembly, RuntimeInitializeLoadType.BeforeSceneLoad);
        // An 80 x 80 square driven anticlockwise seen from above (left turns), a node every 5 m from the middle of a side (the
        // origin), corners at nodes 8, 24, 40 and 56. Named node1..node64 and made out of order; node20b sits 5 mm past node20,
        // so node20 is dropped.
        Vector3 Node(int k)
        {
            k = (k + 8) % 64;
            return k < 16 ? new Vector3(-40 + 5 * k, 0, 0) : k < 32 ? new Vector3(40, 0, 5 * (k - 16))
                : k < 48 ? new Vector3(40 - 5 * (k - 32), 0, 80) : new Vector3(-40, 0, 80 - 5 * (k - 48));
        }
        var spline = new GameObject("Spline").AddComponent<SplineMaster>().transform;
        foreach (int k in Enumerable.Range(0, 64).OrderBy(k => (k * 37) % 64))
            new GameObject("node" + (k + 1)).transform.SetParent(spline, false);
        foreach (Transform node in spline) node.position = Node(int.Parse(node.name.Substring(4)) - 1);
        var extra = new GameObject("node20b").transform;
        extra.SetParent(spline, false);
        extra.position = Node(19) + new Vector3(0, 0, 0.005f);

        BakedCurve baked = null;
        var manager = new GameObject("SplineManager").AddComponent<SplineManager>();
        manager.onCurveFinishedBaking += c => baked = c;
        Assert.True(PlayerLoop.RunUntil(() => baked != null, 10));
        Assert.Same(manager.LastBakedCurve, baked);

        Assert.Equal(65, baked.Points.Count); // 64 nodes and the start again
        Assert.Equal(baked.PointPositions[0], baked.PointPositions[64]);
        Assert.Equal(320f, baked.CalculateLinearLength(), 2);
        Near(new Vector3(40, 0, 0), baked.GetPositionAt(8 / 64f));
        Near(new Vector3(40, 0, 2.5f), baked.GetPositionAt(8.5f / 64));
        Near(new Vector3(40, 0, 0), baked.GetPositionAt(1 + 8 / 64f));
        Near(new Vector3(40, 0, 0), baked.GetPositionAt(-56 / 64f));
        Near(new Vector3(0, 0, 1), baked.GetTangentAt(12 / 64f));
        // Curvature is the smoothed turn angle: left turns are negative and the loop turns once round.
        Assert.Equal(-360f, baked.Points.Take(64).Sum(p => p.CurveValue), 0);
        Assert.True(baked.GetCurvatureAt(8 / 64f) < -10f);
        Assert.True(Mathf.Abs(baked.GetCurvatureAt(0)) < 1f);
        var turns = baked.CalculateTurns(5f);
        Assert.Equal(4, turns.Count);
        Assert.All(turns, t => Assert.Equal(-1f, t.Sign));
        Assert.InRange(turns[0].TurnStart, 4 / 65f, 7 / 65f);
        Assert.InRange(turns[0].TurnEnd, 10 / 65f, 13 / 65f);

        // The road sampler of a car standing at node 0 (the origin, heading +x): sample 8 is the car and the rest lie a node
        // apart, relative to the car.
        var track = new GameObject("Track");
        track.SetActive(false);
        var car = new GameObject("Car");
        car.SetActive(false);
        var follower = car.AddComponent<CurveFollower>();
        follower.Curve = baked;
        follower.Percent = 0f;
        var sampler = car.AddComponent<UniformCurveSampler>();
        sampler.m_percentDistanceBetweenSamples = 1 / 64f;
        sampler.Track = track.AddComponent<TrackManager>();
        sampler.Track.PlayerId = 0;
        car.SetActive(true);
        PlayerLoop.Frame();

        Assert.Same(follower, sampler.Evaluator);
        Assert.Equal(50, sampler.CurrentEvaluation.Count);
        Near(Vector3.zero, sampler.CurrentEvaluation[8]);
        Near(new Vector3(40, 0, 20), sampler.CurrentEvaluation[20]);
        // The road's sideways offsets (x; the road keeps its own depths): straight up to the corner at sample 16, then 5 m more
        // to the left for each node after the left turn.
        for (int i = 0; i < 24; i++)
            Assert.Equal(i <= 16 ? 0f : -5f * (i - 16), sampler.CurrentRelativeEvaluation[i].x, 3);
        Assert.Equal(-8 / 64f, sampler.TrackStartPercent, 5);
    }

    [Fact]
    public void LineSmootherSplitsSegmentsEvenlyAndKeepsTheGivenPoints()
    {
        var points = new[] { new Vector3(0, 1, 0), new Vector3(10, 1, 0), new Vector3(20, 1, 0), new Vector3(30, 1, 0), new Vector3(34, 1, 0) };
        Vector3[] smooth = LineSmoother.SmoothLine(points, new Vector3[points.Length], 2.5f);

        // Three 10 m segments get three new points each; the 4 m one is shorter than two segment lengths and gets none.
        Assert.Equal(5 + 3 * 3, smooth.Length);
        Assert.Equal(points, smooth.Where(p => points.Contains(p)).Distinct());
        int middle = Array.IndexOf(smooth, points[1]);
        Near(new Vector3(12.5f, 1, 0), smooth[middle + 1], 1e-3f);
        Near(new Vector3(15f, 1, 0), smooth[middle + 2], 1e-3f);
        Near(new Vector3(17.5f, 1, 0), smooth[middle + 3], 1e-3f);
        Assert.Equal(points[2], smooth[middle + 4]);
        Assert.Equal(points[4], smooth.Last());
    }
}
