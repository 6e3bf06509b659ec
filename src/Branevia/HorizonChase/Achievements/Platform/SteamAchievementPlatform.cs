/*
 * Maps the game's achievement ids onto Steam achievements and stats through SteamUserStats. Unlock
 * sets the Steam achievement whose name equals the enum member name, then starts a coroutine that
 * retries StoreStats. The UpdateStat overloads look the id up in either the float-stat table or
 * the int-stat table and set that Steam stat. Every write is skipped while the platform is
 * offline, and every result is reported only through the PC log.
 */
using System;
using System.Collections.Generic;
using Branevia.HorizonChase.Achievements.Model;
using Branevia.HorizonChase.Input.Model;
using Branevia.Util;
using Steamworks;
using System.Collections;
using Branevia.HorizonChase.Input.Platform.Pc;
using UnityEngine;

namespace Branevia.HorizonChase.Achievements.Platform
{
    public class SteamAchievementPlatform: IAchievementPlatform
    {
        /// <summary>
        /// These cup-completion ids are backed by float stats, and each value is the Steam stat
        /// name. Only the float UpdateStat overload accepts these ids.
        /// </summary>
        private readonly Dictionary<EAchievementId, string> _floatStatDictionary;
        /// <summary>
        /// These are counter-style ids backed by int stats. Only the int UpdateStat overload
        /// accepts them, and GetCurrentKmDrivenFromStat reads the RunLotsOfMiles entry.
        /// </summary>
        private readonly Dictionary<EAchievementId, string> _intStatDictionary;

        /// <summary>
        /// The log delegates are built once in the constructor so that both UpdateStat overloads
        /// write identical messages.
        /// </summary>
        private readonly Action<EAchievementId, string> _logTryModifyStat;
        private readonly Action<EAchievementId> _logUpdateStatusSuccess;
        private readonly Action<EAchievementId> _logUpdateStatusFailed;
        private readonly Action<EAchievementId> _statInvalid;


        public SteamAchievementPlatform()
        {
            _floatStatDictionary = new Dictionary<EAchievementId, string>
            {
                { EAchievementId.CompleteCalifornia, "cup_california" },
                { EAchievementId.CompleteChile, "cup_chile" },
                { EAchievementId.CompleteBrazil, "cup_brazil" },
                { EAchievementId.CompleteSouthAfrica, "cup_south_africa" },
                { EAchievementId.CompleteGreece, "cup_greece" },
                { EAchievementId.CompleteIceland, "cup_iceland" },
                { EAchievementId.CompleteUAE, "cup_united_arab_emirates" },
                { EAchievementId.CompleteIndia, "cup_india" },
                { EAchievementId.CompleteAustralia, "cup_australia" },
                { EAchievementId.CompleteChina, "cup_china" },
                { EAchievementId.CompleteJapan, "cup_japan" },
                { EAchievementId.CompleteHawaii, "cup_hawaii" }
            };

            _intStatDictionary = new Dictionary<EAchievementId, string>()
            {
                { EAchievementId.FinishWorldTourAllGold, "gold_races_count" },
                { EAchievementId.FinishWorldTourAllSuper, "super_trophy_count" },
                { EAchievementId.FinishAllTournamentsGoldEasy, "amateur_tournaments_won" },
                { EAchievementId.FinishAllTournamentsGoldMedium, "professional_tournaments_won" },
                { EAchievementId.FinishAllTournamentsGoldHard, "master_tournaments_won" },
                { EAchievementId.GetLotsOfScore, "points_accumulated" },
                { EAchievementId.InstallAllUpgrades, "upgrades_installed" },
                { EAchievementId.RunLotsOfMiles, "travelled_kilometers" },
                { EAchievementId.WinLotsOfConsecutiveRaces, "race_win_streak" },
                { EAchievementId.DriveAllCars,"cars_finished_races" }
            };
            
            _logTryModifyStat = (key, stat) => PcInputPlatform.Log($"Trying to set Stat: {key} to: {stat}");
            _logUpdateStatusSuccess = (stat) => PcInputPlatform.Log($"Updated Stat: {stat} SUCCESS");
            _logUpdateStatusFailed = (status) => PcInputPlatform.Log($"Updated Stat: {status} FAILED");
            _statInvalid = x => PcInputPlatform.Log("Stat does not exist: " + x.ToString());
        }
        
        /// <summary>
        /// The user argument is ignored. The Steam name comes from the enum, so
        /// EAchievementId.CompleteChile unlocks the achievement named "CompleteChile".
        /// </summary>
        public void Unlock(IInputUser user, EAchievementId achievementId)
        {
            if (!InputHandler.Instance.Platform.IsOnline)
            {
                return;
            }
            PcInputPlatform.Log("Attempting to Unlock Achievement: " + achievementId);

            // The result only reaches the log. A failed SetAchievement still schedules a flush.
            bool value = SteamUserStats.SetAchievement(achievementId.ToString());
            
            PcInputPlatform.Log("Achievement: " + achievementId + ", unlocked? " + value);
            // Each unlock starts its own flush coroutine, so unlocking several achievements in a
            // row leads to several overlapping store attempts.
            EventProxy.StartCoroutine(FlushAchievements);
        }

        /// <summary>
        /// The coroutine waits 3 s, then tries StoreStats up to 10 times, 1 s apart, and stops at
        /// the first success. Attempts fall at about 3, 4 … 12 s. If all of them fail, it ends
        /// silently at about 13 s.
        /// </summary>
        IEnumerator FlushAchievements()
        {
            yield return new WaitForSeconds(3);
            for (int i = 0; i < 10; i++)
            {
                    
                if (SteamUserStats.StoreStats())
                {
                    break;
                }else
                {
                    yield return new WaitForSeconds(1);
                }
            }
        }

        /// <summary>
        /// The user argument is unused. An id that is missing from the int table is logged as
        /// invalid and nothing is set. For example, CompleteChile is rejected here because it
        /// belongs to the float table.
        /// </summary>
        public void UpdateStat(IInputUser user, EAchievementId achievementId, int intVal)
        {
            if (!InputHandler.Instance.Platform.IsOnline)
            {
                return;
            }
            
            if (_intStatDictionary.ContainsKey(achievementId))
            {
                var stat = _intStatDictionary[achievementId];

                var result = SteamUserStats.SetStat(stat, intVal);

                // This is logged after SetStat, so the "Trying to set" line appears even when the
                // call has already failed.
                _logTryModifyStat(achievementId, intVal.ToString());

                if (result == true)
                {
                    _logUpdateStatusSuccess(achievementId);
                }
                else
                {
                    _logUpdateStatusFailed(achievementId);
                }
            }
            else
            {
                _statInvalid(achievementId);
            }
        }

        public void UpdateStat(IInputUser user, EAchievementId achievementId, float floatVal)
        {
            if (!InputHandler.Instance.Platform.IsOnline)
            {
                return;
            }
            // Only cup ids pass this check. Any counter id sent with a float value is logged as
            // invalid.
            if (_floatStatDictionary.ContainsKey(achievementId))
            {
                var stat = _floatStatDictionary[achievementId];

                var result = SteamUserStats.SetStat(stat, floatVal);

                // Invariant culture makes the log show 0.5 rather than 0,5 on locales that use a
                // decimal comma.
                _logTryModifyStat(achievementId, floatVal.ToString(System.Globalization.CultureInfo.InvariantCulture));

                if (result == true)
                {
                    _logUpdateStatusSuccess(achievementId);
                }
                else
                {
                    _logUpdateStatusFailed(achievementId);
                }
            }
            else
            {
                _statInvalid(achievementId);
            }
        }

        /// <summary>
        /// There is no online check, and the bool result of GetStat is ignored. The method returns
        /// whatever GetStat wrote to the out value.
        /// </summary>
        public int GetCurrentKmDrivenFromStat()
        {
            int val = 0;
            SteamUserStats.GetStat(_intStatDictionary[EAchievementId.RunLotsOfMiles], out val);
            return val;
        }
    }
}
