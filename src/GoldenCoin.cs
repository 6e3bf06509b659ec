/*
 * A golden coin pickup plays the coin haptic pulse, raises the car's golden coin event and plays
 * the coin sound on that user's controller.
 */
using Branevia.HorizonChase.Input;

public class GoldenCoin : RaceCoin
{
    protected override void OnCollect()
    {
        HapticFeedback.Trigger(Track.PlayerCar.PlayerId, EHapticFeedbackType.CoinPickup, EHapticFeedbackSide.Center);
        Track.PlayerCar.OnGoldenCoinCollect.SafeCall(Track.PlayerCar);
        AudioManager.PlaySoundOnController("sfx_ui_getcoin", Track.PlayerCar.UserId);
    }
}
