// Stand-in for UnityEngine.Profiling's CustomSampler and UnityEngine.Analytics' Analytics (engine API): holders, no profiler or analytics service.
using System.Collections.Generic;

namespace UnityEngine.Profiling
{
    public class CustomSampler
    {
        public string name { get; private set; }
        public static CustomSampler Create(string name) => new CustomSampler { name = name };
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class Analytics
    {
        /// <summary>No analytics service is set up behind the stand-in: events are checked, then refused as not initialized.</summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (string.IsNullOrEmpty(customEventName)) return AnalyticsResult.InvalidData;
            if (eventData != null && eventData.Count > 10) return AnalyticsResult.TooManyItems;
            return AnalyticsResult.NotInitialized;
        }
    }
}
