using System;
using System.Linq;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.Replay;
using Branevia.HorizonChase.Replay.Platform;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.race;

namespace Branevia.HorizonChase.Data
{
	/// <summary>
	/// Session state shared by the menus and the race: the running game mode, the race being
	/// played and the player's last selections. Nothing here is saved; the profile keeps progress.
	/// </summary>
	public static class StaticData
	{
		/// <summary>
		/// Which screen the campaign map opens on after a race.
		/// </summary>
		public enum ETargetAfterRace
		{
			Next,
			Same,
			Map
		}

		/// <summary>
		/// Saved score of the race just played, as it was before the results replaced it.
		/// </summary>
		public class RaceScore
		{
			public int Coins;
			public int Fuel;
			public int Tokens;
		}

		/// <summary>
		/// Racers on the grid, players included. Positions run from 1 to this count.
		/// </summary>
		public const int NumRacers = 20;

		private static int _numPlayers = 1;

		public static GameModeData GameModeData { get; private set; }
		public static EGameMode SelectedGameMode { get; private set; }
		public static Race Race { get; set; }
		public static CurrentRaceData CurrentRaceData { get; set; }
		public static PlayerCar LastRaceBestPlayer { get; set; }
		public static readonly RaceScore PlayerRacePreviousScore = new RaceScore();
		public static ETargetAfterRace ETargetScreenAfterRace { get; set; }
		public static IProgressController CurrentProgressController { get; set; }

		private static Cup _lastSelectedCup;
		/// <summary>
		/// The cup last picked on the globe; until one is picked, the cup the profile last played.
		/// </summary>
		public static Cup LastSelectedCup
		{
			get { return _lastSelectedCup ?? UserProfilePersistence.Instance.GetLastPlayedCup(); }
			set { _lastSelectedCup = value; }
		}
		public static int LastSelectedCityIndex { get; set; }
		public static int LastSelectedRaceIndex { get; set; }
		public static int LastSelectedCupAnimIndex { get; set; }
		public static int LastSelectedRookieCupAnimIndex { get; set; }
		public static string SelectedCity { get; set; }
		public static string LastSelectedCity { get; set; }
		public static bool ShouldSelectAndSnapToLastCup { get; set; }
		private static string _carId;
		/// <summary>
		/// The first player's car in the running mode, the one the race is run with; the menu's
		/// background race names its car here before its race builds a mode (RRApplication).
		/// </summary>
		public static string CarId { get { return GameModeData?.PlayerCars.FirstOrDefault() ?? _carId; } set { _carId = value; } }

		public static bool GhostEnabled { get; set; }
		public static EOnlineUserFilter GhostFilter { get; set; }
		public static bool HasReplayData { get; set; }
		public static ReplayMetadata ReplayMetadata { get; set; }
		public static EGetReplayDataResult LastReplayGetDataResult { get; set; }

		public static bool HasLoadedMainScenes { get; set; }
		public static bool HasReconfiguredPlayers { get; set; }
		/// <summary>
		/// Set when every player is ready in car selection; LoadingManager clears it once the race
		/// has loaded.
		/// </summary>
		public static bool HasLockedRaceConfig { get; set; }
		public static bool PlayedAnyRace { get; set; }
		public static bool IsTestingUi { get; set; }
		public static bool IsLoadingCredits { get; set; }

		public static bool IsInGameMode { get { return GameModeData != null; } }

		/// <summary>
		/// Set by LoadingManager on the mode data: true from the moment a race scene has loaded
		/// until another scene is loaded.
		/// </summary>
		public static bool IsInRace { get { return GameModeData != null && GameModeData.IsInRace; } }

		/// <summary>
		/// Local players. Setting it also resizes the mode's player car lists, whose own setter
		/// writes back here.
		/// </summary>
		public static int NumPlayers
		{
			get { return _numPlayers; }
			set
			{
				_numPlayers = value;
				if (GameModeData != null)
				{
					GameModeData.NumPlayers = value;
				}
			}
		}

		/// <summary>
		/// AI cars fill the grid up to NumRacers.
		/// </summary>
		public static int NumEnemies { get { return NumRacers - _numPlayers; } }

		/// <summary>
		/// Only marks the mode; StartSelectedGameMode builds its data.
		/// </summary>
		public static void SelectGameMode(EGameMode gameMode)
		{
			SelectedGameMode = gameMode;
		}

		public static void StartSelectedGameMode()
		{
			StartGameMode(SelectedGameMode);
		}

		/// <summary>
		/// Replaces the mode data with a fresh one for gameMode, sized for the current players. The
		/// selection follows the mode built, which is Campaign for an unknown mode.
		/// </summary>
		public static void StartGameMode(EGameMode gameMode)
		{
			SelectedGameMode = gameMode;
			ReplaceGameModeData(() => GameModeDataFactory.GetGameModeData(gameMode));
			SelectedGameMode = GameModeData.Mode;
		}

		/// <summary>
		/// Starts the running mode over; the factory carries its difficulty across.
		/// </summary>
		public static void ResetGameMode()
		{
			GameModeData oldGameModeData = GameModeData;
			if (oldGameModeData != null)
			{
				ReplaceGameModeData(() => GameModeDataFactory.GetGameModeData(oldGameModeData));
			}
		}

		/// <summary>
		/// Back to a single player with no mode, race or ghost chosen.
		/// </summary>
		public static void Reset()
		{
			ReplaceGameModeData(null);
			SelectedGameMode = EGameMode.None;
			NumPlayers = 1;
			Race = null;
			CurrentRaceData = null;
			LastRaceBestPlayer = null;
			HasReplayData = false;
			ReplayMetadata = default;
			CarId = null;
			HasLockedRaceConfig = false;
		}

		/// <summary>
		/// The old data is disposed before the new one is built: it stops listening for results,
		/// and modes that keep a static instance or a loaded season release it first.
		/// </summary>
		private static void ReplaceGameModeData(Func<GameModeData> create)
		{
			if (GameModeData != null)
			{
				GameModeData.Dispose();
				GameModeData = null;
			}
			if (create != null)
			{
				GameModeData = create();
				GameModeData.NumPlayers = _numPlayers;
			}
		}
	}
}
