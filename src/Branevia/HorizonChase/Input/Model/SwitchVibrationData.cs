/*
 * Holds vibration settings looked up by channel and by feedback type. SwitchVibrationDataItem and
 * SwitchConstantVibrationData resolve a requested ESwitchVibrationChannel in two passes. The first
 * pass looks for an exact channel match. The second pass is a fallback that accepts a center
 * channel or a side-mapped channel of the same frequency band. SwitchVibrationData is a singleton
 * asset whose list maps each EHapticFeedbackType to a side and a vibration file name, and its load
 * hook reads Instance once when the runtime starts.
 */
using System;
using System.Collections.Generic;
using Branevia.Pattern.Singleton;
using UnityEngine;

namespace Branevia.HorizonChase.Input.Model
{
    [Serializable]
    public class SwitchVibrationDataItem
    {
        public List<EHapticFeedbackType> FeedbackTypes;
        public List<SwitchVibrationCurveData> Curves;

        /// <summary>
        /// Curves must be non-null, and null entries are skipped. An exact Channel match in the
        /// first pass wins outright. Only when there is none does the second pass run, and there
        /// list order decides between a center fallback and a side match, because the first
        /// qualifying entry is returned. Returns null when nothing matches.
        /// </summary>
        public SwitchVibrationCurveData GetChannel(ESwitchVibrationChannel channel, EHapticFeedbackSide actionSide = EHapticFeedbackSide.Center)
        {
            for (var index = 0; index < Curves.Count; index++)
            {
                var curve = Curves[index];
                if (curve != null)
                {
                    if (curve.Channel == channel)
                    {
                        return curve;
                    }
                }
            }

            for (var index = 0; index < Curves.Count; index++)
            {
                var curve = Curves[index];
                if (curve != null)
                {
                    if (curve.Channel.IsCenter() && curve.Channel.IsHighFrequency() == channel.IsHighFrequency())
                    {
                        return curve;
                    }

                    // Maps the curve's channel through actionSide and compares it with the
                    // requested channel mapped through Center, so a curve authored for one side
                    // can serve a request once actionSide is applied; the frequency band must
                    // still agree.
                    if (curve.Channel.GetSide(actionSide) == channel.GetSide(EHapticFeedbackSide.Center) && curve.Channel.IsHighFrequency() == channel.IsHighFrequency())
                    {
                        return curve;
                    }
                }
            }

            return null;
        }
    }

    [Serializable]
    public class SwitchVibrationConstantChannelData
    {
        public ESwitchVibrationChannel Channel;
        [Range(0f,1f)]
        public float MaxStrength;
    }

    [Serializable]
    public class SwitchConstantVibrationData
    {
        public List<EHapticFeedbackType> FeedbackTypes;
        public List<SwitchVibrationConstantChannelData> Channels;
        public float FadeTime;

        /// <summary>
        /// Same two-pass lookup as SwitchVibrationDataItem.GetChannel, but yields the entry's
        /// MaxStrength, and 0 when no channel qualifies, which is the bottom of MaxStrength's 0 to
        /// 1 range.
        /// </summary>
        public float GetChannel(ESwitchVibrationChannel channel, EHapticFeedbackSide actionSide = EHapticFeedbackSide.Center)
        {
            for (var index = 0; index < Channels.Count; index++)
            {
                var curve = Channels[index];
                if (curve != null)
                {
                    if (curve.Channel == channel)
                    {
                        return curve.MaxStrength;
                    }
                }
            }

            for (var index = 0; index < Channels.Count; index++)
            {
                var curve = Channels[index];
                if (curve != null)
                {
                    if (curve.Channel.IsCenter() && curve.Channel.IsHighFrequency() == channel.IsHighFrequency())
                    {
                        return curve.MaxStrength;
                    }

                    if (curve.Channel.GetSide(actionSide) == channel.GetSide(EHapticFeedbackSide.Center) && curve.Channel.IsHighFrequency() == channel.IsHighFrequency())
                    {
                        return curve.MaxStrength;
                    }
                }
            }

            return 0;
        }
    }

    [CreateAssetMenu]
    public class SwitchVibrationData : SingletonResourceScriptableObject<SwitchVibrationData>
    {
        /// <summary>
        /// Unity calls this when the runtime loads; reading Instance and discarding it makes the
        /// singleton's Instance getter run at load rather than at first use.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        public static void Initialize()
        {
            var instance = Instance;
        }

        /// <summary>
        /// Inside SwitchVibrationData this nested type hides the namespace-level
        /// SwitchVibrationDataItem, so VibrationData and GetData use this three-field version.
        /// </summary>
        [Serializable]
        public class SwitchVibrationDataItem
        {
            public EHapticFeedbackType FeedbackType;
            public EHapticFeedbackSide Side;
            public string VibrationFile;
        }

        public List<SwitchVibrationDataItem> VibrationData;

        /// <summary>
        /// Linear scan returning the first entry whose FeedbackType matches, so any later duplicate
        /// is never reached; returns null if none match.
        /// </summary>
        public SwitchVibrationDataItem GetData(EHapticFeedbackType feedbackType)
        {
            for (var index = 0; index < VibrationData.Count; index++)
            {
                var data = VibrationData[index];
                if (data.FeedbackType == feedbackType)
                {
                    return data;
                }
            }

            return null;
        }
    }
}
