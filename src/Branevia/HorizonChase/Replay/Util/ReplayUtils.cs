/*
 * Matches a replay's Steam user to the local PC input user, and assigns leaderboard positions to
 * replay metadata. Entries are numbered from startPos, and local entries without network access
 * move to the end unranked. Trailing offline entries get positions estimated from a linear fit of
 * position on total time over the online entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Input.Platform.Pc;
using Branevia.HorizonChase.Replay.Platform;
using static Branevia.HorizonChase.Replay.Platform.SteamReplayPlatform;

namespace Branevia.HorizonChase.Replay.Util {
	public static class ReplayUtils {
		/// <summary>
		/// Any pair other than a PC input user with a Steam replay user yields false.
		/// </summary>
		public static bool ReplayUserIsLocalUser(IReplayPlatformUser replayUser, IInputUser localUser) {
			PcInputUser asPcInputUser = localUser as PcInputUser;
			SteamReplayUser asSteamReplayUser = replayUser as SteamReplayUser;

			return (asPcInputUser != null) && (asSteamReplayUser != null) && (asPcInputUser.SteamId == asSteamReplayUser.PlayerId);
		}

		public static void CalculateLeaderboardPositions(List<ReplayMetadata> resultList, int startPos, int endPos) {
			int firstOnlineIndex = -1;
			// Scanning from the end, this finds the highest index of an online entry; only the
			// offline entries after it are estimated later.
			for(int i = resultList.Count - 1; i >= 0; i--) {
				if(resultList[i].IsOnline) {
					firstOnlineIndex = i;
					break;
				}
			}

			if(InputHandler.Instance.Platform.CanUseNetworkFeatures) { //Check for local players
				for(int i = 0; i < resultList.Count; i++) {
					IInputUser user = resultList[i].LocalUser;

					if(user != null) {
						if(!user.CanUseNetworkFeatures) {
							// Moved entries get -1, so when the loop reaches them again at the end
							// this check skips them and the loop ends.
							if(resultList[i].PositionAtLeaderboard >= 0) {
								ReplayMetadata data = resultList[i];
								resultList.RemoveAt(i--); //i gets decreased because we removed the entry.

								data.PositionAtLeaderboard = -1;
								resultList.Add(data); //Add it at the end
							}
						}
					}
				}
			}

			for(int i = 0; i < resultList.Count; i++) {
				if(resultList[i].PositionAtLeaderboard < 0) {
					return; //No need to continue calculations here. Just return the list as is.
				}

				ReplayMetadata data = resultList[i];
				// For example, with startPos 11 the entry at index 2 gets 13.
				data.PositionAtLeaderboard = i + startPos;
				resultList[i] = data;
			}

			if(firstOnlineIndex >= 0 && resultList.Count >= endPos - startPos + 1) {
				double[] x = resultList.Where((result) => result.IsOnline).Select((result) => (double) result.TotalTime).ToArray();
				double[] y = resultList.Where((result) => result.IsOnline).Select((result) => (double) result.PositionAtLeaderboard).ToArray();

				int n = x.Length;
				int last = n / 2; //Calculate the linear regression with half of the online entries. Seems to be better overall.

				double a, b;
				// The results are used below as intercept a and slope b of position over total
				// time.
				MathUtils.LinearRegression(x, y, last, x.Length, out a, out b);

				for(int i = firstOnlineIndex + 1; i < resultList.Count; i++) {
					if(resultList[i].IsOnline) {
						continue;
					}

					ReplayMetadata data = resultList[i];

					data.PositionAtLeaderboard = (int) Math.Round(b * data.TotalTime + a);

					// Keeps positions strictly increasing: an estimate of 19 after a previous 20
					// becomes 21.
					if(data.PositionAtLeaderboard <= resultList[i-1].PositionAtLeaderboard) {
						data.PositionAtLeaderboard = 1 + resultList[i-1].PositionAtLeaderboard;
					}

					resultList[i] = data;
				}
			}
		}
	}
}
