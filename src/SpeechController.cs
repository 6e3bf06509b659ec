/*
 * A singleton that holds speech settings for cars. It builds per-car key lists for each
 * SpeechType, decides which speaker side a key shows on, returns each type's trigger chance, and
 * remembers which keys were already used. Keys follow speech_<carId>_<type><index>, with indexes
 * from 1 to the type's count, and with no index for out_of_nitros and first_place. Awake must run
 * before GetSpeechSide or OnShowSpeech are used, because it creates the right-side set and the
 * callback array.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

using Object = UnityEngine.Object;


public class SpeechController : MonoBehaviour
{
    /// <summary>
    /// Number of indexed keys built per type; random gets 5, giving random1 to random5.
    /// </summary>
    public const int NITRO_SPEECH_COUNT = 2;
	public const int CRASH_SPEECH_COUNT = 3;
	public const int OVERTAKE_SPEECH_COUNT = 3;
	public const int RANDOM_SPEECH_COUNT = 5;

	// singleton
    public static SpeechController Instance { get; private set; }

	// speech strings that should be on speaker right side, others go to left side
	[SerializeField]
	private List<string> _rightSpeechKeys;

	// keys of the speeches that were already said
	private HashSet<string> _saidSpeeches;

	public enum SpeechSide
    {
        Left = 0,
        Right = 1
	}

	/// <summary>
	/// Values become key text through ToString, so renaming one changes every key built for it.
	/// </summary>
	public enum SpeechType
	{
		random,
		nitro,
		out_of_nitros,
		crash,
		overtake,
		first_place
	}

	private Dictionary<SpeechType, List<string>> _availableSpeechKeys;

    /// <summary>
    /// A duplicate destroys only this component, not its GameObject.
    /// </summary>
    void Awake()
    {
        if (Instance != null)
        {
            Destroy(this);
            return;
        }

        Instance = this;
		
        OnShowSpeech = new Action<string, SpeechSide>[4];
		
		RightSpeechHash = new HashSet<string>(_rightSpeechKeys);
    }

    public HashSet<string> RightSpeechHash { get; private set; }

	/// <summary>
	/// Returns a new dictionary on every call, with a list for every SpeechType. For carId "car1",
	/// nitro holds speech_car1_nitro1 and speech_car1_nitro2, and out_of_nitros holds only
	/// speech_car1_out_of_nitros.
	/// </summary>
	public Dictionary<SpeechType, List<string>> InitializeKeyDictionary( string carId )
	{
		Dictionary<SpeechType, List<string>> returningDictionary = new Dictionary<SpeechType, List<string>>();

		//-- initialize the dictionary
		SpeechType[] speechTypes = (SpeechType[])Enum.GetValues( typeof( SpeechType ) );
		foreach (SpeechType type in speechTypes)
			returningDictionary[type] = new List<string>();
		
		//-- initialize each type
		InitializeKeyList(carId, returningDictionary[SpeechType.nitro], SpeechType.nitro, NITRO_SPEECH_COUNT);
		InitializeKeyList(carId, returningDictionary[SpeechType.crash], SpeechType.crash, CRASH_SPEECH_COUNT);
		InitializeKeyList(carId, returningDictionary[SpeechType.overtake], SpeechType.overtake, OVERTAKE_SPEECH_COUNT);
		InitializeKeyList(carId, returningDictionary[SpeechType.random], SpeechType.random, RANDOM_SPEECH_COUNT);
		InitializeKeyList(carId, returningDictionary[SpeechType.out_of_nitros], SpeechType.out_of_nitros, 1);
		InitializeKeyList(carId, returningDictionary[SpeechType.first_place], SpeechType.first_place, 1);

		return returningDictionary;
	}

	/// <summary>
	/// Appends to the caller's list; indexes start at 1, so a count of 3 adds keys 1, 2 and 3.
	/// </summary>
	private void InitializeKeyList( string carId, List<string> m_keyList, SpeechType p_speechType, int p_valueCount )
	{
		for (int i = 1; i <= p_valueCount; i++)
		{
			string str = BuildSpeechString(p_speechType, carId, i);		//-- the i is to stop at the correct number of speeches we want to play
			m_keyList.Add(str);
		}
	}

    /// <summary>
    /// Keys missing from the serialized right-side list default to Left.
    /// </summary>
    public SpeechSide GetSpeechSide(string p_key)
    {
        return RightSpeechHash.Contains(p_key) ? SpeechSide.Right : SpeechSide.Left;
    }

	/// <summary>
	/// No current SpeechType value reaches the default branch, which logs and returns 0.
	/// </summary>
	public float GetSpeechChance( SpeechType p_speechType )
	{
		switch (p_speechType)
		{
			case SpeechType.random:			return m_randomChance;
			case SpeechType.nitro:			return m_nitroChance;
			case SpeechType.out_of_nitros:	return m_outOfNitroChance;
			case SpeechType.crash:			return m_crashChance;
			case SpeechType.overtake:		return m_overtakeChance;
			case SpeechType.first_place:	return m_firstPlaceChance;
			default:						Debug.Log("[SpeechController] Speech chance not set for " + p_speechType);
											return 0;
		}
	}

	private string BuildSpeechString( SpeechType p_speechType, string p_carId, int p_speechIndex )
	{
		//-- if none of the game speeches have the index, build a string only with the type and car minus the index
		string str = null;
		switch( p_speechType )
		{
			case SpeechType.out_of_nitros:
			case SpeechType.first_place:
				str = p_speechType.ToString();	//-- don't add the index, since it doesnt exist
				break;
			default:
				str = string.Format( "{0}{1}", p_speechType, p_speechIndex);
				break;
		}

		return string.Format("speech_{0}_{1}", p_carId, str);
	}

	/// <summary>
	/// Checks and marks in one call: the first query for a key records it and returns false, and
	/// later queries return true. Merely asking therefore marks the key. The set is created on
	/// first use.
	/// </summary>
	public bool HasSaidSpeech(string p_key)
	{
		if (_saidSpeeches == null)
		{
			_saidSpeeches = new HashSet<string>();
		}

		if (_saidSpeeches.Contains(p_key))
		{
			return true;
		}

		_saidSpeeches.Add(p_key);
		
		return false;
	}

    /// <summary>
    /// Four callback slots created in Awake; each slot stays null until something assigns it.
    /// </summary>
    public Action<string, SpeechSide>[] OnShowSpeech;
    private float lastSpeechTime = 0f;

    [Header("Distance Scaling")]
    public AnimationCurve ScaleCurve;
    public float MinScale = 1f;
    public float MaxScale = 6f;
    public float MaxDistance = 55f;

    [Header("Intervals")]
    [SerializeField] public float MinDelayBetweenSpeeches = 4f;
    [SerializeField] public float SecondsBetweenRandomSpeeches = 10f;

	[Header("Speech Chances")]
	[SerializeField][Range(0.0f, 1.0f)] public float m_nitroChance = .3f;
	[SerializeField][Range(0.0f, 1.0f)] public float m_outOfNitroChance = 1.0f;
	[SerializeField][Range(0.0f, 1.0f)] public float m_crashChance = .1f;
	[SerializeField][Range(0.0f, 1.0f)] public float m_overtakeChance = .1f;
    [SerializeField][Range(0.0f, 1.0f)] public float m_firstPlaceChance = .3f;
	[SerializeField][Range(0.0f,1.0f)] public float m_randomChance = .08f;

}
