/*
 * Serializable record of one session's start and stop ticks, its running flag and its race count.
 * The copy constructor copies all four fields; a null source leaves the defaults.
 */
using System;

[Serializable]
public class ProfileTelemetryData
{
	public long SessionStartedTicks;

	public long SessionStoppedTicks;

	public bool SessionRunning;

	public int SessionRaceCount;

	public ProfileTelemetryData()
	{
	}

	public ProfileTelemetryData(ProfileTelemetryData p_other)
	{
		if (p_other != null)
		{
			SessionStartedTicks = p_other.SessionStartedTicks;
			SessionStoppedTicks = p_other.SessionStoppedTicks;
			SessionRunning = p_other.SessionRunning;
			SessionRaceCount = p_other.SessionRaceCount;
		}
	}
}
