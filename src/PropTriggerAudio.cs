/*
 * Plays a 2D audio group when the player's car enters this trigger at 300 km/h or faster.
 */
using UnityEngine;

public class PropTriggerAudio : MonoBehaviour
{
    [SerializeField]
    private string m_audioGroupName;


    private void Awake()
    {
        if (string.IsNullOrEmpty(m_audioGroupName))
        {
            this.enabled = false;
        }
    }

    void OnTriggerEnter(Collider p_collider)
    {
        CarCollidable carCollidable = p_collider.GetComponent<CarCollidable>();

        // Only colliders whose CarCollidable view is the player's car count; other cars and
        // objects are ignored.
        if (carCollidable != null && carCollidable.View is PlayerCarTrackView)
        {
            //This is a player car
            PlayerCarTrackView playerCarView = carCollidable.View as PlayerCarTrackView;
            

            // The threshold is inclusive: 300 plays the sound, 299.9 does not.
            if (playerCarView.Controller.CurrentSpeedKPH >= 300f)
            {
                Branevia.Sound.DoctorAudio.Play2D(m_audioGroupName);
            }
        }
    }
}
