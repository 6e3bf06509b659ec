/// <summary>
/// Nitro pickup granting the player car nitro; being collect-once, collecting it also sets the
/// mover's collected flag.
/// </summary>
public class RaceNitro : RaceCollectible
{
    protected override void Awake()
    {
        base.Awake();

        m_collectOnce = true;
    }

	protected override void OnCollect()
	{
		Track.PlayerCar.GetNitroPickup();
        Track.PlayerCar.OnNitroCollect.SafeCall();
		AudioManager.PlaySoundOnController("sfx_ui_getnitro", Track.PlayerCar.UserId);
	}
}
