/// <summary>
/// Fuel pickup: refuels the player car, fires its callback, plays a sound.
/// </summary>
public class RaceFuel : RaceCollectible
{
	protected override void OnCollect()
	{
		Track.PlayerCar.GetFuelPickup();
        Track.PlayerCar.OnFuelCollect.SafeCall();
		AudioManager.PlaySoundOnController("sfx_ui_getgas", Track.PlayerCar.UserId);
	}
}
