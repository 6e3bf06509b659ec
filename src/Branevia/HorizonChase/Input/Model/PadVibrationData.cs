/*
 * Holds the vibration settings in a singleton ScriptableObject resource and looks them up by
 * haptic feedback type. Pulse and constant settings each get a static dictionary, which is built
 * lazily from the serialized list on first lookup. Initialize loads the resource when the game
 * starts.
 */
using System;
using System.Collections.Generic;
using Branevia.Pattern.Singleton;
using UnityEngine;

namespace Branevia.HorizonChase.Input.Model
{
    [CreateAssetMenu]
    public class PadVibrationData : SingletonResourceScriptableObject<PadVibrationData>
    {
        private static Dictionary<EHapticFeedbackType, VibrationPulseData> _dictionary = new Dictionary<EHapticFeedbackType, VibrationPulseData>();
        private static Dictionary<EHapticFeedbackType, ConstantVibrationData> _constantDictionary = new Dictionary<EHapticFeedbackType, ConstantVibrationData>();

        public List<VibrationPulseData> VibrationData = new List<VibrationPulseData>();
        public List<ConstantVibrationData> ConstantVibrationData = new List<ConstantVibrationData>();
        public List<SwitchVibrationData> SwitchVibrationData = new List<SwitchVibrationData>();
        public List<SwitchConstantVibrationData> SwitchConstantVibrationData = new List<SwitchConstantVibrationData>();

        [RuntimeInitializeOnLoadMethod]
        public static void Initialize()
        {
            // Reading Instance forces the resource to load at startup, before any lookup.
            var unused = Instance;
        }

        private static List<EHapticFeedbackType> _monoErrorWorkaround = new List<EHapticFeedbackType>();
        
        /// <summary>
        /// The dictionary is passed by ref so that a rebuilt map replaces the static field. It is
        /// rebuilt whenever it is empty, so a list with no feedback types triggers a rebuild on
        /// every call. An entry listing several types is stored under each one, and a type listed
        /// by two entries maps to the later entry. Unknown types return null.
        /// </summary>
        private static T GetData<T>(EHapticFeedbackType feedbackType, ref Dictionary<EHapticFeedbackType, T> dictionary, IEnumerable<T> list,
            Func<T, IList<EHapticFeedbackType>> getFeedbackTypes) where T : class
        {
            if (Instance == null)
                return null;
            
            if (dictionary == null || dictionary.Count == 0)
            {
                dictionary = new Dictionary<EHapticFeedbackType, T>();
                foreach (var data in list)
                    foreach (var effect in getFeedbackTypes(data))
                        dictionary[effect] = data;
            }
            
            dictionary.TryGetValue(feedbackType, out T result);
            
            return result;
        }

        public static VibrationPulseData GetVibrationCurve(EHapticFeedbackType feedbackType)
        {
            return GetData(feedbackType, ref _dictionary, 
                Instance.VibrationData, data => data.FeedbackTypes);
        }

        public static ConstantVibrationData GetConstantVibration(EHapticFeedbackType feedbackType)
        {
            return GetData(feedbackType, ref _constantDictionary, 
                Instance.ConstantVibrationData, data => data.FeedbackTypes);
        }
    }
}
