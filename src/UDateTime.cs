using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// A UTC date and time that the inspector and data files hold as text, e.g. "2021-03-01 15:00".
/// Text that does not parse gives DateTime.MinValue.
/// </summary>
[Serializable]
public class UDateTime
{
    [SerializeField] private string _dateTime;

    public DateTime Value
    {
        get
        {
            DateTime value;
            DateTime.TryParse(_dateTime, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out value);
            return value;
        }
    }
}
