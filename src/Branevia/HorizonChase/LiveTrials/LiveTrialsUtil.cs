/*
 * Builds Live Trials season objects from JSON text. JsonUtility fills a season component's plain
 * fields, but races, balance overrides, spline banding and spline enemies are components on their
 * own GameObjects. Their JSON is therefore cut out of the raw text by finding a known field name
 * and matching braces, and each block is applied to a newly created component. Matching is by
 * order: the n-th block found for a marker fills the n-th slot. Both public readers set the
 * calling thread's culture to invariant, and it stays that way after they return.
 */
using System;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

namespace Branevia.HorizonChase.LiveTrials
{
public static class LiveTrialsUtil
{
    private const string _localSeasonDatabasePath = "LiveTrials/all_seasons.json";
    private const string _localSeasonDebugPath = "LiveTrials/debug_season.json";

    [Serializable]
    private class SeasonCollectionDto
    {
        public LiveTrialsSeason[] Seasons;

        public SeasonCollectionDto(LiveTrialsSeason[] seasons)
        {
            Seasons = seasons;

            // Calling it explicitly here because JsonUtility doesn't call 
            //  the constructors for the Season and Race classes by any means.
            for (int i = 0; i < seasons.Length; i++)
            {
                seasons[i].RefreshRaceList();
            }
        }
    }

    /// <summary>
    /// This is read only to learn whether SplineEnemies is present and how many entries it has. The
    /// components themselves are filled from sliced text.
    /// </summary>
    [Serializable]
    private class BalanceOverrideDto
    {
        public BalanceOverride BalanceOverride;
        public SplineBanding   SplineBanding;
        public SplineEnemies[] SplineEnemies;
    }

    /// <summary>
    /// IMPORTANT: This will not find the start before the last '{' in the json input
    /// </summary>
    /// <param name="json"></param>
    /// <param name="startIndex"></param>
    /// <returns></returns>
    private static int GetJsonBlockEnd(string json, int startIndex)
    {
        // Starts at the last '{' at or before startIndex and counts braces after it until they
        // balance, returning the index just past the matching '}'. Example: for {"a":{"b":1}} with
        // startIndex 1, the count reaches 2 at index 5, 1 at 11 and 0 at 12, and 13 is returned.
        // Every brace character counts, quoted or not. With no closing match, the result is
        // json.Length.
        int leftSquigglyIx = json.LastIndexOf("{", startIndex, StringComparison.OrdinalIgnoreCase) + 1;
        int balanceCounter = 1; // since there was one '{' found

        while (balanceCounter > 0 && leftSquigglyIx < json.Length)
        {
            switch (json[leftSquigglyIx])
            {
                case '{':
                    balanceCounter++;
                    break;
                case '}':
                    balanceCounter--;
                    break;
            }

            leftSquigglyIx++;
        }

        return leftSquigglyIx;
    }

    private static string GetJsonBlockFromStartMarker(string json, string marker, int startIndex, out int endIndex)
    {
        // Stepping back 1 from the marker's opening quote lands on the object's '{' only when the
        // marker is the first field and directly follows the brace. In [{"SeasonId":3}] the marker
        // sits at 2, so the block starts at 1. A marker at index 0 also gives -1 and is reported
        // as missing.
        int markerIndex = json.IndexOf(marker, startIndex, StringComparison.OrdinalIgnoreCase) - 1;

        if (markerIndex < 0)
        {
            endIndex = -1;
            return null;
        }

        // endIndex is returned so that the caller's next search starts after this block.
        endIndex = GetJsonBlockEnd(json, markerIndex);

        string result = json.Substring(markerIndex, endIndex - markerIndex);

        return result;
    }

    private static string GetJsonBlockFromFieldName(string json, string marker)
    {
        int markerIndex = json.IndexOf(marker, 0, StringComparison.OrdinalIgnoreCase);

        if (markerIndex < 0)
        {
            return null;
        }

        // Takes the first '{' after the field name, so the field's value must be an object. The
        // block runs from that brace to its match.
        int leftCurlyIx = json.IndexOf("{", markerIndex + marker.Length, StringComparison.OrdinalIgnoreCase);
        int rightCurlyIx = GetJsonBlockEnd(json, leftCurlyIx);

        string result = json.Substring(leftCurlyIx, rightCurlyIx - leftCurlyIx);

        return result;
    }

    // http://answers.unity3d.com/questions/1149756/how-to-copy-a-component-from-an-existing-gameobjec.html
    private static void CopyData<T>(T from, T to)
    {
        // Copies serializable fields by writing from to JSON and overwriting to with that JSON.
        JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(from), to);
    }

    public static LiveTrialsSeason[] ReadSeasonListFromJson(string json)
    {
        try
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // This parse only supplies the number of seasons. Each slot is then replaced by a full
            // ReadSeasonFromJson of the block that starts at its "SeasonId" field.
            var seasonCollection = JsonUtility.FromJson<SeasonCollectionDto>(json);

            int startOffset = 0;
            for (int i = 0; i < seasonCollection.Seasons.Length; i++)
            {
                string seasonJson = GetJsonBlockFromStartMarker(json, "\"SeasonId\"", startOffset, out startOffset);
                seasonCollection.Seasons[i] = ReadSeasonFromJson(seasonJson);
            }

            return seasonCollection.Seasons;
        }
        catch (Exception ex)
        {
            // Any failure is logged and returned as an empty array instead of being thrown.
            Debug.LogErrorFormat("Error loading seasons database: {0}", ex);
            return new LiveTrialsSeason[0];
        }
    }

    public static LiveTrialsSeason ReadSeasonFromJson(string json)
    {
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        // Each call makes a new GameObject. Its season component receives the top-level fields,
        // including a RaceList whose length decides how many race blocks are read.
        var season = new GameObject().AddComponent<LiveTrialsSeason>();
        JsonUtility.FromJsonOverwrite(json, season);

        if (Application.isPlaying)
        {
            // DontDestroyOnLoad is applied only in play mode, where Unity allows it.
            GameObject.DontDestroyOnLoad(season);
        }

        var raceCount = season.RaceList.Count;

        var raceJson = new string[raceCount];
        var balanceOverrides = new string[raceCount];

        // the ordering will make the JSON stay in the same order as in debug_season.json
        int startOffset = 0;
        for (int i = 0; i < raceCount; i++)
        {
            raceJson[i] = GetJsonBlockFromStartMarker(json, "\"RaceItemId\"", startOffset, out startOffset);
            // Each override is cut from that race's own block, so it cannot pick up another race's
            // data. It is null when the race has none.
            balanceOverrides[i] = GetJsonBlockFromFieldName(raceJson[i], "\"BalanceOverride\"");
        }

        for (int i = 0; i < raceCount; i++)
        {
            var race = new GameObject().AddComponent<LiveTrialsRace>();
            JsonUtility.FromJsonOverwrite(raceJson[i], race);
            race.WasLoadedFromJson = true;

            // Races become children of the season and replace the RaceList entries that
            // JsonUtility produced. The name is 1-based, so index 0 with id abc gives "Race 1:
            // abc".
            race.transform.parent = season.transform;
            race.name = string.Format("Race {0}: {1}", i + 1, race.RaceItemId);
            season.RaceList[i] = race;

            race.Music = null;
            race.Environment = null;

            race.DayTexture = null;
            race.NightTexture = null;
            race.AlphaTexture = null;

            if (!string.IsNullOrEmpty(balanceOverrides[i]))
            {
                // we must use this object to check null values on properties
                var balanceReader = JsonUtility.FromJson<BalanceOverrideDto>(balanceOverrides[i]);
                // The nested BalanceOverride object is looked up by its bare name. Without it the
                // race gets no override, and its banding and enemies are skipped as well.
                var balanceJson = GetJsonBlockFromFieldName(balanceOverrides[i], "BalanceOverride");
                if (string.IsNullOrEmpty(balanceJson))
                    continue;

                var balanceObj = new GameObject("BalanceOverride").AddComponent<BalanceOverride>();
                JsonUtility.FromJsonOverwrite(balanceJson, balanceObj);
                balanceObj.transform.parent = race.transform;

                var bandingJson = GetJsonBlockFromFieldName(balanceOverrides[i], "SplineBanding");
                if (!string.IsNullOrEmpty(bandingJson))
                {
                    var splineBanding = balanceObj.gameObject.AddComponent<SplineBanding>();
                    JsonUtility.FromJsonOverwrite(bandingJson, splineBanding);
                }

                if (balanceReader.SplineEnemies != null)
                {
                    // startOffset can restart at zero because every race block was already sliced
                    // in the first loop. Each "PropName" block becomes one more SplineEnemies
                    // component on the BalanceOverride GameObject.
                    startOffset = 0;
                    for (int j = 0; j < balanceReader.SplineEnemies.Length; j++)
                    {
                        var enemyJson = GetJsonBlockFromStartMarker(balanceOverrides[i], "\"PropName\"", startOffset, out startOffset);
                        var splineEnemies = balanceObj.gameObject.AddComponent<SplineEnemies>();
                        JsonUtility.FromJsonOverwrite(enemyJson, splineEnemies);
                    }
                }

                race.BalanceOverride = balanceObj;
            }           
        }

        season.name = "Live Trials Season - " + season.SeasonNameKey;
        // A tag can only be assigned if it is defined in the project's tag list; otherwise Unity
        // raises an error.
        season.tag = "Playground";
        return season;
    }
}
}
