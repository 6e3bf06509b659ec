/*
 * Maps each MotorType to its mixer group and engine clips. The map is built from the serialized
 * MotorSoundDatas list on the first lookup and kept for later calls. An unknown type falls back,
 * with a warning, to the first dictionary entry.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.Audio;

public class CarMotorSoundsDataList : ScriptableObject
{
    #region Motor sounds
    public List<MotorSoundData> MotorSoundDatas;
    #endregion

    #region Dictionary
    Dictionary<MotorType, MotorSoundData> m_dictionary;

    public MotorSoundData GetMotorSoundsForMotorType(MotorType p_type)
    {
        if (m_dictionary == null)
        {
            StartDictionary();
        }

        if (!m_dictionary.ContainsKey(p_type))
        {
            Debug.LogWarning("MotorType MotorSoundData NOT FOUND, using random MotorType");
            // First() throws InvalidOperationException if MotorSoundDatas was empty.
            return m_dictionary.First().Value;
        }

        return m_dictionary[p_type];
    }

    private void StartDictionary()
    {
        m_dictionary = new Dictionary<MotorType, MotorSoundData>();
        for (int i = 0; i < MotorSoundDatas.Count; i++)
        {
            // A MotorType listed twice makes Add throw, leaving the dictionary partly filled.
            m_dictionary.Add(MotorSoundDatas[i].Type, MotorSoundDatas[i]);
        }
    }
    #endregion

    #region MotorSoundData class
    [System.Serializable]
    public class MotorSoundData
    {
        public MotorType Type;

        public AudioMixerGroup EngineMixerGroup;

        public List<AudioClip> MotorSounds;
    }
    #endregion
}
