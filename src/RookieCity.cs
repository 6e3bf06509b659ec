/*
 * City type that adds one extra live-trials race to the campaign city data.
 */
using System;
using UnityEngine;
using com.branevia.retroracers.model.item.game;
using com.branevia.retroracers.model.item.game.city;
using Branevia.HorizonChase.LiveTrials;

[Serializable]
public class RookieCity : City
{
	public LiveTrialsRace ExtraCampaignRace;

	public RookieCity()
	{
	}
}
