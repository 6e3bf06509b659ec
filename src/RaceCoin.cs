/*
 * A plain coin: Awake sets m_collectOnce, and a pickup plays the coin haptic pulse and raises the
 * car's coin event.
 */
using Branevia.HorizonChase.Input;
using UnityEngine;

public class RaceCoin : RaceCollectible
{
    protected override void Awake()
    {
        base.Awake();
        m_collectOnce = true;
    }

    protected override void OnCollect()
    {
        HapticFeedback.Trigger(Track.PlayerCar.PlayerId, EHapticFeedbackType.CoinPickup, EHapticFeedbackSide.Center);
        Track.PlayerCar.OnCoinCollect.SafeCall(Track.PlayerCar);
    }
}
