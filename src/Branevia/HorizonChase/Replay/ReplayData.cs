/*
 * Replay container that sets a version of 2 and creates an empty sample list; Sample's private
 * setter means callers add samples rather than replace the list. EventTimeStamp pairs a time with
 * an event id taken from its state argument.
 */
using System.Collections.Generic;

namespace Branevia.HorizonChase.Replay
{
    [System.Serializable]
    public class ReplayData : BaseReplayData
    {
        public ReplayData()
        {
            Version = 2;
            Sample = new List<ReplaySample>();
        }

        public float TotalTime
        {
            get;
            set;
        }

        public List<ReplaySample> Sample
        {
            get;
            private set;
        }

        public string Username
        {
            get
            {
                return "Kit";
            }
        }
    }
    
    [System.Serializable]
    public struct EventTimeStamp
    {
        public float Time;
        public int EventId;

        public EventTimeStamp(float time, int state)
        {
            Time = time;
            EventId = state;
        }
    }
}
