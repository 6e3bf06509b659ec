/*
 * Limits calls per CallType with a sliding window: each Inspector Throttle allows Limit calls in
 * any span of Seconds. Start indexes the list by type, and each type keeps a queue of recorded
 * calls that is purged of expired ones whenever it is read. RegisterAPICall checks the limit and
 * records the call in one step.
 */
using System.Collections.Generic;
using UnityEngine;

public class APIThrottler : MonoBehaviour
{
    public enum CallType
    {
        NintendoDataStoreSearchLight,
        NintendoDataStorePostObject,
        NintendoDataStoreGetObject,
        NintendoDataStoreUpdateObject,
		NintendoDataStoreGetMeta,
		NintendoDataStoreChangeMeta,
		NintendoDataStorePerpetuateObject
    }

    [System.Serializable]
    public class Throttle
    {
        #region Public Attributes

        public CallType Type;

        /// <summary>
        ///     Defines how many calls are permitted
        /// </summary>
        public int Limit;

        /// <summary>
        ///     Defines the Window of validity of the requests of the type contained.
        ///     E.g. With a Seconds of 10 and Limit of 4 you can have 4 calls per 10 seconds with
        ///     almost anytime distribution.
        /// </summary>
        public int Seconds;

        #endregion
    }

    public class Call
    {
        #region Constructors and Destructors

        public Call(float calledAt, float expiresAt)
        {
            CalledAt = calledAt;
            ExpiresAt = expiresAt;
        }

        #endregion

        #region Public Properties

        public float CalledAt { get; private set; }

        public float ExpiresAt { get; private set; }

        #endregion
    }

    #region Private Attributes

    [SerializeField]
    private List<Throttle> _throttledEndpoints = new List<Throttle>();

    private readonly Branevia.DataStructures.AutoDictionary<CallType, Queue<Call>> _callQueueDictionary =
        new Branevia.DataStructures.AutoDictionary<CallType, Queue<Call>>();

    private readonly Dictionary<CallType, Throttle> _throttlesDictionary = new Dictionary<CallType, Throttle>();

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Must run before any check. Two entries with the same Type make Add throw, and a type left
    /// out of the list makes later checks throw KeyNotFoundException.
    /// </summary>
    public void Start()
    {
        foreach (Throttle throttle in _throttledEndpoints)
        {
            _throttlesDictionary.Add(throttle.Type, throttle);
        }
    }

    #endregion

    #region Methods

    private Queue<Call> GetQueue(CallType callType)
    {
        Queue<Call> dataStoreCallQueue = _callQueueDictionary.Get(callType);

        //Removes Expired Calls
        while (dataStoreCallQueue.Count > 0)
        {
            Call callPeek = dataStoreCallQueue.Peek();
            // Calls for a type are queued in time order with the same Seconds, so expiry times
            // rise along the queue and purging can stop at the first live call. A call expiring
            // exactly now still counts.
            if (callPeek.ExpiresAt < Time.time)
            {
                dataStoreCallQueue.Dequeue();
                continue;
            }
            break;
        }
        return dataStoreCallQueue;
    }

    public bool CanCallAPI(CallType type)
    {
        // With Limit 4 and Seconds 10, calls at 0, 1, 2 and 3 s fill the window, so a check at 5 s
        // fails. At 10.1 s the first call has expired, which frees one slot.
        if (GetQueue(type).Count >= _throttlesDictionary[type].Limit)
        {
            return false;
        }
        return true;
    }

    public bool RegisterAPICall(CallType type)
    {
        if (!CanCallAPI(type))
        {
            return false;
        }

        // Expiry is Time.time plus the type's Seconds.
        GetQueue(type).Enqueue(new Call(Time.time, Time.time + _throttlesDictionary[type].Seconds));

        return true;
    }

    #endregion
}
