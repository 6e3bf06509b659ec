/*
 * Plays the selected car's score-shine UI sound, using the "fury" variant when no car id is set.
 */
using UnityEngine;
using Branevia.HorizonChase.Data;
using Branevia.Sound;

public static class RRAudio
{
    public static void PlayRaceOrTotalScoreSound()
    {
        string carName = StaticData.CarId;
        if (string.IsNullOrEmpty(carName))
        {
            carName = "fury";
        }
        DoctorAudio.Play2D("sfx_ui_race_totalscoreshine_" + carName);
    }
}
