/*
 * Plays the UI sting sound group named after a car id. The id is the simulated one when m_simulate
 * is set in the editor, otherwise StaticData.CarId, or cruiser when that is null or empty.
 */
using Branevia.HorizonChase.Data;
using UnityEngine;

public class PlayCurrentCarModelSting : MonoBehaviour
{
    [SerializeField]
    private bool m_simulate;
	[SerializeField]
	private string m_simulatedCarId;

    public void PlayCarSting()
    {
        string carId;
        if (m_simulate && Application.isEditor)
        {
            carId = m_simulatedCarId;
        } else {
            carId = StaticData.CarId;
            if (string.IsNullOrEmpty(carId)) {
                carId = "cruiser";
            }
        }

        Branevia.Sound.DoctorAudio.Play2D("sfx_ui_race_totalscoreshine_" + carId);
    }
}
