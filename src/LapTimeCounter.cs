using System;

/// <summary>
/// Race and lap times of a car on the game clock, so pauses are not counted.
/// </summary>
public class LapTimeCounter
{
    private float m_startTime;
    private float m_stopTime;
    private bool m_running;
    private float m_lastLapTotal;
    private float m_bestLap = float.MaxValue;

    /// <summary>
    /// Raised by LapTimer with the lap's time and whether it is the best lap so far.
    /// </summary>
    public Action<float, bool> onLapTime;

    /// <summary>
    /// Seconds since StartTimer, frozen by StopTimer.
    /// </summary>
    public float TotalTime
    {
        get { return (m_running ? TimeManager.time : m_stopTime) - m_startTime; }
    }

    public void StartTimer()
    {
        m_startTime = TimeManager.time;
        m_lastLapTotal = 0f;
        m_running = true;
    }

    public void StopTimer()
    {
        if (!m_running)
            return;
        m_stopTime = TimeManager.time;
        m_running = false;
    }

    /// <summary>
    /// Closes the current lap.
    /// </summary>
    public void LapTimer()
    {
        float total = TotalTime;
        float lapTime = total - m_lastLapTotal;
        m_lastLapTotal = total;
        bool isBest = lapTime < m_bestLap;
        if (isBest)
            m_bestLap = lapTime;
        onLapTime.SafeCall(lapTime, isBest);
    }
}
