/*
 * Player-owned copy of a car model that keeps the PlayerItem id scheme and unlock-seen flags.
 */
using System;
using com.branevia.retroracers.model.item.player;
using com.branevia.retroracers.model.item.game;

[Serializable]
public class PlayerCarModel : PlayerItem
{
    public PlayerCarModel(CarModel p_car) : base(p_car)
    {
    }

    public PlayerCarModel()
    {
    }

	/// <summary>
	/// Ignores anything that is not a PlayerCarModel. Otherwise only the base seen flags are
	/// copied.
	/// </summary>
	public override void Update (PlayerItem other)
	{
		var _other = other as PlayerCarModel;

		if (null == _other)
		{
			return;
		}

		base.Update (other);
	}
}
