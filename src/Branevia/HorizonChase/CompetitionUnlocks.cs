/*
 * Holds static lists and a prefix, and splits text into entries; the component removes itself as
 * soon as it wakes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Branevia.HorizonChase
{
public class CompetitionUnlocks : MonoBehaviour
{
public static List<string> UnlockedCarIds;
public static List<string> UnlockedRaceIds;
public static string LeaderboardPrefix;

void Awake()
{
	Destroy(this);
}

public static List<string> SplitList(string contents)
{   
	// Empty entries are dropped, so "a, b;;c" gives a, b and c; null contents throws.
	return contents.Split(new[] { '\r', '\n', '\t', ',', ' ', ';', ':' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
}

List<string> LoadListFromFile(string filename)
{
	TextAsset asset = Resources.Load<TextAsset>(filename);
	if (asset == null)
	{
		return null;
	}

	return SplitList(asset.text);      
}

IEnumerator Start()
{
	yield break;
}
}
}
