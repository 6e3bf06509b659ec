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
