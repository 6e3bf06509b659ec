/*
 * Reports game and race events to Unity Analytics as custom events tagged with the default user's
 * name. For race start and race end it also posts a PlayerActivity through AwsAnalytics, and each
 * event is echoed to the analytics log. Race and leaderboard events read the current race, the
 * first player car and the first player's total time from StaticData, so that data must be
 * populated when they are called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Branevia.HorizonChase.Data;
using UnityEngine.Analytics;

namespace Branevia.HorizonChase.Analytics
{
    public class AnalyticsProviderSteam : IAnalyticsProvider
    {
        public override void GameStarted()
        {
            AnalyticsManager.Log("Game Started");
            UnityEngine.Analytics.Analytics.CustomEvent("GameStarted", new Dictionary<string, object>()
            {
                {"User", InputHandler.Instance.Platform.DefaultUser.Name},
                { "timeStamp", System.DateTime.Now.ToString(CultureInfo.InvariantCulture)}
            });
        }

        public override void GameEnded()
        {
            AnalyticsManager.Log("Game Ended");
            UnityEngine.Analytics.Analytics.CustomEvent("GameEnded", new Dictionary<string, object>()
            {
                {"User", InputHandler.Instance.Platform.DefaultUser.Name},
                { "timeStamp", System.DateTime.Now.ToString(CultureInfo.InvariantCulture)}
            });
        }

        public override void RaceStarted()
        {
            var gameId = InputHandler.Instance.Platform.GetMainPlayerUniqueId();
            var pilotName = InputHandler.Instance.Platform.GetMainPlayerName();
            var activity = new PlayerActivity(PlayerActivity.ActivityType.RaceStarted, gameId, pilotName,
                StaticData.CurrentRaceData);
            
            // The AWS post runs as a coroutine, so the Unity event below is sent without waiting
            // for it.
            AwsAnalytics.SendToServer(activity);


            AnalyticsManager.Log("Race Started");
            UnityEngine.Analytics.Analytics.CustomEvent("RaceStarted", new Dictionary<string, object>()
            {
                {"User", InputHandler.Instance.Platform.DefaultUser.Name},
                {"race", StaticData.Race.ItemId},
                {"car", StaticData.GameModeData.PlayerCars[0]},
                {"timeStamp", System.DateTime.Now.ToString(CultureInfo.InvariantCulture)}
            });
        }

        public override void RaceEnded()
        {
            var gameId = InputHandler.Instance.Platform.GetMainPlayerUniqueId();
            var pilotName = InputHandler.Instance.Platform.GetMainPlayerName();
            var activity = new PlayerActivity(PlayerActivity.ActivityType.RaceEnded, gameId, pilotName,
                StaticData.CurrentRaceData);
            
            AwsAnalytics.SendToServer(activity);

            AnalyticsManager.Log("Race Ended");
            UnityEngine.Analytics.Analytics.CustomEvent("RaceEnded", new Dictionary<string, object>()
            {
                {"User", InputHandler.Instance.Platform.DefaultUser.Name},
                {"race", StaticData.Race.ItemId},
                {"car", StaticData.GameModeData.PlayerCars[0]},
                {"timeStamp", StaticData.CurrentRaceData.PlayerData[0].TotalTime},
                {"time", System.DateTime.Now.ToString(CultureInfo.InvariantCulture)}
            });
        }

        /// <summary>
        /// Sends the same fields as RaceEnded under the event name SaveToLeaderboard, but posts no
        /// AWS activity.
        /// </summary>
        public override void LeaderboardTryAdd()
        {
            AnalyticsManager.Log("Leaderboard Try Add");
            UnityEngine.Analytics.Analytics.CustomEvent("SaveToLeaderboard", new Dictionary<string, object>()
            {
                {"User", InputHandler.Instance.Platform.DefaultUser.Name},
                {"race", StaticData.Race.ItemId},
                {"car", StaticData.GameModeData.PlayerCars[0]},
                {"timeStamp", StaticData.CurrentRaceData.PlayerData[0].TotalTime},
                {"time", System.DateTime.Now.ToString(CultureInfo.InvariantCulture)}
            });
        }
    }
}
