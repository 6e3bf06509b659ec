namespace Branevia.HorizonChase.Model.Game
{
	/// <summary>
	/// Values are grouped in tens by category.
	/// </summary>
	public enum EGameplayEvent
	{
		None = 0,

		// Collisions

		PropCollision = 10,
		SignpostCollision = 11,

		CarBackCollision  = 20,
		CarFrontCollision = 21,
		CarLateralCollision = 22,

		// Coins

		CoinCollected = 30,

		// Brake 

		BrakeUsed = 40,

		// Reach Hyperspeed 

		Hyperspeed = 50,

		// Use nitro without nitro 
		FailedNitro = 60,
	}
}
