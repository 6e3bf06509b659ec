using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Helpers for lists that wrap around, like the points of a closed track.
/// </summary>
public static class ListUtils
{
    /// <summary>
    /// The item offset places from index, wrapping at both ends: offset -1 from 0 is the last item.
    /// </summary>
    public static T GetRelativePosition<T>(int index, int offset, IList<T> list)
    {
        int count = list.Count;
        return list[((index + offset) % count + count) % count];
    }

    public static T GetNext<T>(int index, IList<T> list)
    {
        return GetRelativePosition(index, 1, list);
    }

    public static T GetPrevious<T>(int index, IList<T> list)
    {
        return GetRelativePosition(index, -1, list);
    }

    /// <summary>
    /// Pads every number in the names with leading zeroes to the longest one, so names sort in
    /// numeric order ("p2" becomes "p02" next to "p10").
    /// </summary>
    public static void NormalizeLeadingZeroesInNames(List<Transform> list)
    {
        int digits = 0;
        foreach (var item in list)
            foreach (Match match in Regex.Matches(item.name, @"\d+"))
                digits = Mathf.Max(digits, match.Length);

        foreach (var item in list)
            item.name = Regex.Replace(item.name, @"\d+", match => match.Value.PadLeft(digits, '0'));
    }
}
