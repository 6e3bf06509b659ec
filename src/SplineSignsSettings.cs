/*
 * Holds serializable settings for placing curve signs along a spline: turn detection and
 * anticipation, sign group size and offset, prefabs, and a random seed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct SplineSignsSettings
{
	public float TurnAngleThreshold;
	public float Radius;
	public float TurnStartAnticipation;
	public float TurnEndAnticipation;
	public float SignGroupLength;
	public int SignAmount;
	public float SignOffset;
	public CurveSignHandling SignHandling;
	public List<GameObject> SignPrefabs;
	public int Seed;
}
