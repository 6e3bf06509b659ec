/// <summary>
/// What a player confirmed in the pause or results menu.
/// </summary>
public enum ConfirmationType
{
	Retry,
	Quit
}
