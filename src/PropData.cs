using UnityEngine;

/// <summary>
/// Placement options for track props.
/// </summary>
public enum PropDistance
{
	Percentage,
	Target
}

public enum PropDistribution
{
	Uniform,
	NonUniform,
}

public enum PropPosition
{
	Both,
	Left,
	Right,
	Center,
	RandomLane,
}

public enum PropScatter
{
	None,
	FadeFromCenter,
	FadeFromBeginning,
	FadeFromEnd
}

/// <summary>
/// A prop on a race's track: its prefab, where it stands along the lap (SplinePercentage) and
/// across the road (Position; TrackOffset in lanes beyond the props' line, which Center ignores),
/// and its size. A coin taken on a track stays away from that track for the rest of the race.
/// </summary>
[System.Serializable]
public class PropData
{
	/// <summary>
	/// Resources path of the prop's prefab.
	/// </summary>
	public string PrefabPath;
	public float SplinePercentage;
	public PropPosition Position;
	public float TrackOffset;
	public float Scale = 1f;
	public bool FastSpawnScale;
	/// <summary>
	/// With CustomLapVisibility the prop shows only on the laps in VisibleLaps (1 is the first).
	/// </summary>
	public bool CustomLapVisibility;
	public System.Collections.Generic.List<int> VisibleLaps = new System.Collections.Generic.List<int>();

	private GameObject m_prefab;
	private System.Collections.Generic.List<TrackManager> m_hiddenOn;

	/// <summary>
	/// Where the prop was along the drawn range when it came into view, from 0 to 1.
	/// </summary>
	public float TrackPercentage { get; set; }

	public GameObject Prefab
	{
		get
		{
			if (m_prefab == null && !string.IsNullOrEmpty(PrefabPath))
				m_prefab = Resources.Load<GameObject>(PrefabPath);
			return m_prefab;
		}
	}

	public bool ShouldSpawn(TrackManager p_track)
	{
		return m_hiddenOn == null || !m_hiddenOn.Contains(p_track);
	}

	public void SetShouldSpawn(TrackManager p_track, bool p_shouldSpawn)
	{
		m_hiddenOn = m_hiddenOn ?? new System.Collections.Generic.List<TrackManager>();
		m_hiddenOn.RemoveAll(track => track == null || track == p_track);
		if (!p_shouldSpawn)
			m_hiddenOn.Add(p_track);
	}

	/// <summary>
	/// Whether the prop shows to a car that reaches it having run p_travelled laps (counted as
	/// CurvePosition.TravelledPercentage counts them).
	/// </summary>
	public bool IsCustomVisible(float p_travelled)
	{
		int lap = Mathf.Max(1, Mathf.FloorToInt(p_travelled - RRApplication.Instance.RaceDataManager.RaceStartingPosition) + 1);
		return VisibleLaps.Contains(lap);
	}
}
