/// <summary>
/// Lists the scenes the project can show, with InvalidScene as the default at 0.
/// </summary>
public enum EProjectScene
{
	InvalidScene,
	Title,
	Map,
	Loading,
	Game,
	Credits,
	Congratulations,
	BarryEasterEgg,
	GameOver,
}
