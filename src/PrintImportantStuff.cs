/*
 * Debug helper: when A is pressed while the current mode is Live Trials, it logs the selected
 * race's id and name, whether race coins are on, and the current season and race indexes.
 */
using static Branevia.HorizonChase.Data.StaticData;
using EGameMode = Branevia.HorizonChase.Model.Game.EGameMode;
using UnityEngine;

public class PrintImportantStuff : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.A))
        {
            if (GameModeData.Mode == EGameMode.LiveTrials)
            {
                var data = GameModeData as LiveTrialsGameModeData;

                Debug.Log(data.SelectedLiveTrials.RaceItemId);
                Debug.Log(data.SelectedLiveTrials.RaceName);
                Debug.Log(data.HasRaceCoins);
                Debug.Log(data.CurrentSeasonIndex);
                Debug.Log(data.CurrentRaceIndex);
            }
        }
    }
}
