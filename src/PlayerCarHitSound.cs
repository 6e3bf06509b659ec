/*
 * Listens to a PlayerCar's collision and roll-over events and plays a 2D crash sound group for
 * each one. For collisions, the group suffix is picked from the speed passed by the event.
 * RemoveListeners detaches both handlers from the car given to Initialize.
 */
using UnityEngine;
using Branevia.Sound;

public class PlayerCarHitSound : MonoBehaviour
{
    private PlayerCar m_car;

    public void Initialize(PlayerCar p_car)
    {
        m_car = p_car;
        m_car.onCollision += HandleCarCollision;
        m_car.OnRollOver += PlayRollOver;
    }

    void HandleCarCollision(float p_speed)
    {
        Play(p_speed);
    }

    void Play(float p_speedDiff)
    {
        // Play sound based on the current speed
        string l_group = "sfx_player_hitcrash_{0}";
        
        // Under 20 uses small, 20 up to under 40 uses medium, and 40 or more uses big; a value of
        // 35 gives "sfx_player_hitcrash_medium".
        if (p_speedDiff < 20f)
            l_group = string.Format(l_group, "small");
        else if (p_speedDiff < 40f)
            l_group = string.Format(l_group, "medium");
        else
            l_group = string.Format(l_group, "big");

        DoctorAudio.Play2D(l_group);
    }

    void PlayRollOver()
    {
        string l_group = "sfx_player_hitcrash_{0}";
        l_group = string.Format(l_group, "roll");
        DoctorAudio.Play2D(l_group);
    }

    public void RemoveListeners()
    {
        if (m_car != null)
        {
            m_car.onCollision -= HandleCarCollision; 
            m_car.OnRollOver -= PlayRollOver;
        }
    }
}
