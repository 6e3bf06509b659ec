/*
 * Creates the mode object for a game mode, falling back to campaign for any unlisted value. It can
 * also rebuild a fresh object of the same mode from an existing one, copying only the difficulty
 * for tournament and endurance.
 */
namespace Branevia.HorizonChase.Model.Game
{
	public static class GameModeDataFactory
	{
		/// <summary>
		/// The old object is not disposed here, and none of its other state, such as the player
		/// list, is copied.
		/// </summary>
		public static GameModeData GetGameModeData(GameModeData oldGameModeData)
		{
			GameModeData gameModeData = GetGameModeData(oldGameModeData.Mode);
			switch (gameModeData.Mode)
			{
			case EGameMode.Tournament:
			{
				TournamentGameModeData oldTournament = (TournamentGameModeData)oldGameModeData;
				TournamentGameModeData newTournament = (TournamentGameModeData)gameModeData;
				newTournament.Difficulty = oldTournament.Difficulty;
				break;
			}
			case EGameMode.Endurance:
			{
				EnduranceGameModeData oldEndurance = (EnduranceGameModeData)oldGameModeData;
				EnduranceGameModeData newEndurance = (EnduranceGameModeData)gameModeData;
				newEndurance.Difficulty = oldEndurance.Difficulty;
				break;
			}
			}
			return gameModeData;
		}

		public static GameModeData GetGameModeData(EGameMode gameMode)
		{
			switch (gameMode)
			{
			case EGameMode.Campaign:
				return new CampaignGameModeData();
			case EGameMode.Tournament:
				return new TournamentGameModeData();
			case EGameMode.Endurance:
				return new EnduranceGameModeData();
			case EGameMode.LiveTrials:
				return new LiveTrialsGameModeData();
			case EGameMode.ExtraCampaign:
				return new ExtraCampaignGameModeData();
			default:
				return new CampaignGameModeData();
			}
		}
	}
}
