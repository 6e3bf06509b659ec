/*
 * Stores a replay as compact curves and event lists instead of raw samples. During recording, each
 * sample extends a distance curve and a lateral-offset curve. A middle key is dropped whenever the
 * curve without it still matches, within an error bound, every raw sample since the key before it.
 * Animation and nitro states are kept only when their id changes. Serialize packs a version byte,
 * both curves and both event lists into one byte array, scaling times against maxTime, and
 * Deserialize reads the same layout back. Playback evaluates the curves at any time and walks the
 * event lists with forward-only cursors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#pragma warning disable IDE1006, 108

namespace Branevia.HorizonChase.Replay.Serializer
{
    public class CompressedReplaySerializer : IReplaySerializationStrategy
    {
        public List<EventTimeStamp> NitroEvents => _nitroEvents;

        public AnimationCurve PositionCurve => _positionCurve;

        /// <summary>
        /// While recording, both curves use linear tangents between neighbouring keys; only the
        /// distance curve is also checked for never falling.
        /// </summary>
        private readonly AnimationCurve _positionCurve = new AnimationCurve();
        private readonly AnimationCurve _offsetCurve = new AnimationCurve();
        private readonly List<EventTimeStamp> _animationEvents = new List<EventTimeStamp>();
        private readonly List<EventTimeStamp> _nitroEvents = new List<EventTimeStamp>();
        
        /// <summary>
        /// Every recorded sample is kept, because each key removal is tested against all raw
        /// samples after the key before the removed one.
        /// </summary>
        private readonly List<ReplaySample> _rawSamples = new List<ReplaySample>();
        /// <summary>
        /// Largest allowed gap between the curve and a raw sample when a key is dropped: 0.35 for
        /// distance, 1.3 for lateral offset.
        /// </summary>
        private const float _maxPositionError = 0.35f;
        private const float _maxOffsetError = 1.3f;
        /// <summary>
        /// Written as the first byte; Deserialize accepts only this value.
        /// </summary>
        private const byte _currentVersion = 3;

        private int _currentAnimationEventIndex;
        private int _currentNitroEventIndex;

        /// <summary>
        /// Value ranges passed to the fixed-point packing of key values: distance from -24 to
        /// 10000, offset from -11 to 11.
        /// </summary>
        private const float _positionCurveMinValue = -24;
        private const float _positionCurveMaxValue = 10000;
        private const float _offsetCurveMaxValue = 11;

        /// <summary>
        /// Bits the event id takes in each 16-bit event word; the remaining bits hold the time, 14
        /// for nitro and 11 for animation.
        /// </summary>
        private const int _nitroEventsBits = 2;
        private const int _animationEventsBits = 5;
        /// <summary>
        /// Set by Serialize and Deserialize from maxTime and used as the upper end of every packed
        /// time, so both sides must use the same maxTime.
        /// </summary>
        private float _timeMaxValue;
        
        public void AddSample(ReplaySample sample)
        {
            // The raw sample must be stored before the curves are updated, because the key-removal
            // test in AddSampleToCurve reads _rawSamples, this sample included.
            _rawSamples.Add(sample);

            AddSampleToCurve(_positionCurve, sample.Time, sample.Distance, _maxPositionError, (s) => s.Distance, false, true);
            AddSampleToCurve(_offsetCurve, sample.Time, sample.XOffset, _maxOffsetError, (s) => s.XOffset, false, false);

            // Only changes of event id are kept, so a run of samples with the same state becomes
            // one event stamped with the run's first time.
            AddEventToList(_animationEvents, sample.AnimationState);
            AddEventToList(NitroEvents, sample.NitroAnimation);

            CompressedReplaySerializerDebug.SetCurves(_positionCurve, _offsetCurve);
        }

        public bool ReadNextSample(float time, out ReplaySample sample)
        {
            // Time is left at its default, and the method reports success even when the curves are
            // empty.
            sample = new ReplaySample
            {
                Distance = _positionCurve.Evaluate(time),
                XOffset = _offsetCurve.Evaluate(time),
                AnimationState = GetEventFromList(_animationEvents, time, ref _currentAnimationEventIndex),
                NitroAnimation = GetEventFromList(NitroEvents, time, ref _currentNitroEventIndex),
            };

            return true;
        }

        private void AddEventToList(List<EventTimeStamp> eventList, EventTimeStamp sampleEvent)
        {
            if (eventList.Count == 0 || sampleEvent.EventId != eventList[eventList.Count - 1].EventId)
            {
                eventList.Add(sampleEvent);
            }
        }

        /// <summary>
        /// Returns the last event whose time the query has passed, or the first event for earlier
        /// times. Example with events at 0, 2 and 5: a query at 3 moves the cursor to index 1 and
        /// returns the event at 2. A later query at 1 still returns it, because the cursor never
        /// moves back.
        /// </summary>
        private EventTimeStamp GetEventFromList(List<EventTimeStamp> eventList, float time, ref int currentIndex)
        {
            if (eventList.Count == 0)
            {
                return new EventTimeStamp();
            }
            
            if (currentIndex >= eventList.Count - 1)
            {
                return eventList[eventList.Count - 1];
            }

            EventTimeStamp nextEvent = eventList[currentIndex + 1];
            
            while(time > nextEvent.Time && currentIndex < eventList.Count - 1)
            {
                currentIndex++;
                if (currentIndex < eventList.Count - 1)
                {
                    nextEvent = eventList[currentIndex + 1];
                }
            }
            
            return eventList[currentIndex];
            
        }

        private void AddSampleToCurve(AnimationCurve curve, float time, float value, float maxError, 
                                      Func<ReplaySample, float> getOriginalValue,
                                      bool smoothTangents, bool isMonotonic)
        {
            if (smoothTangents)
            {
                curve.AddKey(time, value);
                curve.SmoothTangents(curve.length - 1, 0);
            }
            else
            {
                // Linear tangents: the previous last key is removed and re-added with its
                // out-tangent, and the new key's in-tangent, set to the slope between them, so
                // each segment starts as a straight line.
                Keyframe key = new Keyframe(time, value);
            
                if (curve.length > 0)
                {
                    Keyframe lastKey = curve[curve.length - 1];
                    curve.RemoveKey(curve.length - 1);
                    float tangent = (key.value - lastKey.value) / (key.time - lastKey.time);
                    lastKey.outTangent = key.inTangent = tangent;
                    curve.AddKey(lastKey);
                }
            
                curve.AddKey(key);
            }
            
            // With fewer than three keys there is no middle key to test.
            if (curve.length < 3)
            {
                return;
            }

            Keyframe keyA = curve[curve.length - 3];
            Keyframe keyB = curve[curve.length - 2];
            Keyframe keyC = curve[curve.length - 1];

            // Drops the middle key B on trial, leaving A and C with tangents still computed
            // against B.
            curve.RemoveKey(curve.length - 2);

            float lastValue = 0;
            bool sampleFailsTest = false;
            // Walks raw samples backwards from the newest until it reaches keyA's time. Example:
            // distances 0, 10 and 20 at times 0, 1 and 2 give A and C tangents of 10, so the curve
            // still reads 10 at time 1 and B stays dropped.
            for (int i = _rawSamples.Count - 1; i >= 0 && _rawSamples[i].Time > keyA.time; i--)
            {
                float curveValue = curve.Evaluate(_rawSamples[i].Time);

                // Going backwards in time, a value larger than the later sample's means the curve
                // falls over time, which the monotonic distance curve must not do.
                if(isMonotonic && i < _rawSamples.Count - 1 && curveValue > lastValue)
                {
                    sampleFailsTest = true;
                    break;
                }

                lastValue = curveValue;

                float error = Mathf.Abs(curveValue - getOriginalValue(_rawSamples[i]));
                if (error > maxError)
                {
                    sampleFailsTest = true;
                    break;
                }
            }

            // On failure B is restored: C is removed, then B and C are re-added with their saved
            // keys, so the curve is as it was before the test.
            if (sampleFailsTest)
            {
                curve.RemoveKey(curve.length - 1);
                curve.AddKey(keyB);
                curve.AddKey(keyC);
            }
        }
        
        public byte[] Serialize(float maxTime)
        {
            _timeMaxValue = maxTime;
            
            int currentIndex = 0;
            // The buffer is sized before writing, so each section's size formula must match what
            // its writer emits. Each curve key after the first counts as 3 bytes plus one per
            // tangent.
            int totalArraySize = 4 + GetSerializedCurveSize(_positionCurve, true) + GetSerializedCurveSize(_offsetCurve, true) + GetSerializedEventsSize(_animationEvents) + GetSerializedEventsSize(NitroEvents);
            byte[] returnArray = new byte[totalArraySize];

            // Layout: version byte, distance curve, offset curve, animation events, nitro events;
            // Deserialize reads them in this same order.
            returnArray[currentIndex++] = _currentVersion;
            SerializeCurve(_positionCurve, returnArray, ref currentIndex, _positionCurveMinValue, _positionCurveMaxValue, true);
            SerializeCurve(_offsetCurve, returnArray, ref currentIndex, -_offsetCurveMaxValue, _offsetCurveMaxValue, true);
            SerializeEvents(_animationEvents, returnArray, ref currentIndex, _animationEventsBits);
            SerializeEvents(NitroEvents, returnArray, ref currentIndex, _nitroEventsBits);

            return returnArray;
        }

        public bool Deserialize(byte[] data, float maxTime)
        {
            int currentIndex = 0;

            byte dataVersion = data[currentIndex++];
            // A zero version byte returns false without logging, while any other unexpected
            // version logs an error first.
            if (dataVersion == 0) return false;

            if (dataVersion != _currentVersion)
            {
                Debug.LogErrorFormat("[CompressedReplaySerializer::Deserialize] Invalid data version! Expected:{0} Found:{1}", _currentVersion, dataVersion);
                return false;
            }
            
            // maxTime must equal the value used when serializing, since packed times are scaled
            // against it.
            _timeMaxValue = maxTime;

            // Keys and events are added to whatever the curves and lists already hold, so loading
            // into a used instance mixes the two.
            DeserializeCurve(_positionCurve, data, ref currentIndex, _positionCurveMinValue, _positionCurveMaxValue, true);
            DeserializeCurve(_offsetCurve, data, ref currentIndex, -_offsetCurveMaxValue, _offsetCurveMaxValue, true);
            DeserializeEvents(_animationEvents, data, ref currentIndex, _animationEventsBits);
            DeserializeEvents(NitroEvents, data, ref currentIndex, _nitroEventsBits);
            
            return true;
        }

        /// <summary>
        /// Decodes into this instance, then encodes the result again with the given maxTime;
        /// returns null when the version check fails.
        /// </summary>
        public byte[] Reserialize(byte[] data, float maxTime)
        {
            if (!Deserialize(data, maxTime)) return null;
            return Serialize(maxTime);
        }

        private int GetSerializedCurveSize(AnimationCurve curve, bool highPrecision)
        {
            return 10 + ((curve.length - 1) * ((highPrecision ? 3 : 2) + 
                                               1 +  //Tangent A
                                               1)); //Tangent B
        }

        private void SerializeTangent(float tangent, byte[] dst, ref int currentIndex)
        {
            // Stores the tangent as an angle: Atan gives a value between -π/2 and π/2, and Repeat
            // moves negatives up by 2π, which Tan undoes since its period is π. Example: tangent
            // -1 gives -π/4, stored as 7π/4 and read back as -1.
            float angle = Mathf.Repeat(Mathf.Atan(tangent), 2 * Mathf.PI);
            currentIndex = BytePacker.PackSmallFloat(dst, currentIndex, angle, 0, 2 * Mathf.PI);
        }
        
        private void SerializeCurve(AnimationCurve curve, byte[] dst, ref int currentIndex, float minValue, float maxValue, bool highPrecision)
        {
            currentIndex = BytePacker.PackShort(dst, currentIndex, (ushort)curve.length);

            for (int i = 0; i < curve.length; ++i)
            {
                Keyframe frame = curve[i];

                // The first key has its own packing for time and value, separate from the
                // fixed-point word used by later keys.
                if (i == 0)
                {
                    //Save first time in high precision
                    currentIndex = BytePacker.PackFloat(dst, currentIndex, frame.time, 0, _timeMaxValue);
                    currentIndex = BytePacker.PackHighPrecisionFloat(dst, currentIndex, frame.value);
                }
                else
                {
                    // Every caller passes highPrecision true, so later keys use 10 time bits and
                    // 14 value bits.
                    int timerBits = highPrecision ? 10 : 8;
                    int valueBits = highPrecision ? 14 : 8;
                    
                    int timerMaxValue = (1 << timerBits) - 1;
                    int valueMaxValue = (1 << valueBits) - 1; 

                    uint time = BytePacker.FloatToFixed(frame.time, timerMaxValue, 0, _timeMaxValue);
                    uint value = BytePacker.FloatToFixed(frame.value, valueMaxValue, minValue, maxValue);

                    // Time sits above the value bits in one 24-bit word. Example: time code 5 and
                    // value code 100 give 5 << 14 | 100 = 82020.
                    uint data = (time << valueBits) | (value);

                    currentIndex = highPrecision ? BytePacker.PackSemiInt(dst, currentIndex, (time << valueBits) | (value)) : BytePacker.PackShort(dst, currentIndex, (ushort) data);
                }
                
                SerializeTangent(frame.inTangent, dst, ref currentIndex);
                SerializeTangent(frame.outTangent, dst, ref currentIndex);
            }
        }

        private float DeserializeTangent(byte[] src, ref int currentIndex)
        {
            float deserializedAngle;
            currentIndex = BytePacker.UnpackSmallFloat(src, currentIndex, out deserializedAngle, 0, 2 * Mathf.PI);
            
            return Mathf.Tan(deserializedAngle);
        }
        
        private void DeserializeCurve(AnimationCurve curve, byte[] src, ref int currentIndex, float minValue, float maxValue, bool highPrecision)
        {
            ushort numKeys;
            currentIndex = BytePacker.UnpackShort(src, currentIndex, out numKeys);

            for (int i = 0; i < numKeys; ++i)
            {
                float time, value;
                
                if (i == 0)
                {
                    currentIndex = BytePacker.UnpackFloat(src, currentIndex, out time, 0, _timeMaxValue);
                    currentIndex = BytePacker.UnpackHighPrecisionFloat(src, currentIndex, out value);
                }
                else
                {
                    int timerBits = highPrecision ? 10 : 9;
                    int valueBits = highPrecision ? 14 : 7;
                    
                    int timerMaxValue = (1 << timerBits) - 1;
                    int valueMaxValue = (1 << valueBits) - 1; 
                    
                    uint data = 0;
                    ushort uData = 0;
                    currentIndex = highPrecision ? BytePacker.UnpackSemiInt(src, currentIndex, out data) : BytePacker.UnpackShort(src, currentIndex, out uData);
                    if (!highPrecision) data = uData;
                    
                    // Splits the word back: shifting off the value bits gives the time code, and
                    // masking with valueMaxValue gives the value code.
                    time = BytePacker.FixedToFloat(data >> valueBits, timerMaxValue, 0, _timeMaxValue);
                    value = BytePacker.FixedToFloat((uint)(data & valueMaxValue), valueMaxValue, minValue, maxValue);
                }

                float inTangent = DeserializeTangent(src, ref currentIndex);
                float outTangent = DeserializeTangent(src, ref currentIndex);

                curve.AddKey(new Keyframe (time, value, inTangent, outTangent));
            }
        }

        private int GetSerializedEventsSize(List<EventTimeStamp> eventList)
        {
            // A 2-byte count plus 2 bytes per event.
            return 2 + eventList.Count * 2;
        }

        private void SerializeEvents(List<EventTimeStamp> eventList, byte[] dst, ref int currentIndex, int eventBits)
        {
            currentIndex = BytePacker.PackShort(dst, currentIndex, (ushort) eventList.Count);
            
            for (int i = 0; i < eventList.Count; i++)
            {
                int timerBits = 16 - eventBits;
                int timerMaxValue = (1 << timerBits) - 1;
                int eventMask = (1 << eventBits) - 1;
                    
                // Ids wider than the event bits lose their high bits: with 5 animation bits, id 33
                // is stored as 33 & 31 = 1.
                uint time = BytePacker.FloatToFixed(eventList[i].Time, timerMaxValue, 0, _timeMaxValue);
                ushort data = (ushort)((time << eventBits) | (eventList[i].EventId & eventMask));
                
                currentIndex = BytePacker.PackShort(dst, currentIndex, data);
            }
        }
        
        private void DeserializeEvents(List<EventTimeStamp> eventList, byte[] src, ref int currentIndex, int eventBits)
        {
            ushort numKeys;
            currentIndex = BytePacker.UnpackShort(src, currentIndex, out numKeys);

            for (int i = 0; i < numKeys; ++i)
            {
                int timerBits = 16 - eventBits;
                int timerMaxValue = (1 << timerBits) - 1;
                int eventMask = (1 << eventBits) - 1;
                
                ushort data;
                currentIndex = BytePacker.UnpackShort(src, currentIndex, out data);
                // Shifting off the event bits yields the time code; the mask yields the id.
                float time = BytePacker.FixedToFloat((uint)data >> eventBits, timerMaxValue, 0, _timeMaxValue);
                int eventId = (data & eventMask);
                
                eventList.Add(new EventTimeStamp(time, eventId));
            }
        }
    }   
}
