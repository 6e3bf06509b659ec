/*
 * Lists fuel levels in order, from Full through LowFuel to Empty.
 */
namespace Branevia.HorizonChase.Model.Game
{
	public enum EFuelState
	{
		Full,
		LowFuel,
		Empty,
	}
}
