/*
 * Holds race-end audio names for each placing with matching block times, plus out-of-fuel entries
 * and one shared FadeTime.
 */
using System;

using UnityEngine;

[Serializable]
public struct RaceEndAudioStruct
{
	public string Race1st;
	public string Race2nd;
	public string Race3rd;
	public string RaceAny;
	public string OutOfFuel;

	public float BlockTime1st;
	public float BlockTime2nd;
	public float BlockTime3rd;
	public float BlockTimeAny;
	public float BlockTimeOutOfFuel;

	public float FadeTime;
}
