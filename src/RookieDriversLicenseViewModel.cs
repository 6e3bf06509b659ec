/*
 * Fills the drivers license card with the first player's name and picture, the rookie-mode nitro,
 * collision and rollover counts, and the issue date and ID stored in the profile. It plays a sound
 * when the card is being received. Closing the card disables its UI layer and turns the license
 * key back on.
 */
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.NewUI;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using UnityEngine;
using Branevia.HorizonChase.Input;

public class RookieDriversLicenseViewModel : Branevia.UI.MVVM.ViewModel
{
	[BindProperty]
	public PropertyBinding<IInputUser> User;

	[BindProperty]
	public PropertyBinding<string> Name;

	[BindProperty]
	public PropertyBinding<Texture2D> Picture;

	[BindProperty]
	public PropertyBinding<int> NitroUsed;
	[BindProperty]
	public PropertyBinding<int> Collisions;
	[BindProperty]
	public PropertyBinding<int> Rollovers;

	[BindProperty]
	public PropertyBinding<string> Date;
	[BindProperty]
	public PropertyBinding<string> RandomID;
	

	public void CloseDriversLicense()
	{
		// Closed as the other screens of its layer close, so the globe below takes its keys again,
		// its license key too (the globe's legends were refreshed without it).
		UIStateManager.DisableLayer(1);
		Branevia.HorizonChase.NewUI.ScreenMappedActions.ScreenMappedActionsManager.ToggleCommand("drivers_license_button", true);
	}

	void OnEnable()
	{
	    // Always uses the first player's user, whichever player has focus.
	    User.Value = InputHandler.Instance.Players[0].User;
		Name.Value = InputHandler.Instance.Players[0].User.Name;
		Picture.Value = InputHandler.Instance.Players[0].User.Picture;
		NitroUsed.Value = UserProfilePersistence.Instance.UserProfile.RookieModeUserData.NitroRookieCount;
		// Car and prop collisions are summed: 3 car and 2 prop collisions show as 5.
		Collisions.Value = UserProfilePersistence.Instance.UserProfile.RookieModeUserData.CarCollisionRookieCount + UserProfilePersistence.Instance.UserProfile.RookieModeUserData.PropCollisionRookieCount;
		Rollovers.Value = UserProfilePersistence.Instance.UserProfile.RookieModeUserData.RolloverRookieCount;

		// sound access
		if (UIStateManager.IsStateActive("ROOKIE_DRIVERS_LICENSE_RECEIVE"))
		{
			// Plays only when the card opens in the receive state.
			Branevia.Sound.DoctorAudio.Play2D("sfx_ui_endcup");
		}
		int day = UserProfilePersistence.Instance.UserProfile.RookieModeUserData.DriverLicenseDay;
		int year = UserProfilePersistence.Instance.UserProfile.RookieModeUserData.DriverLicenseYear;
		// Read from the profile; nothing is generated here.
		RandomID.Value = UserProfilePersistence.Instance.UserProfile.RookieModeUserData.DriverLicenseID;
		int m = UserProfilePersistence.Instance.UserProfile.RookieModeUserData.DriverLicenseMonth;
		// The month name comes from a key built from its number, so 7 gives "month_7". Date then
		// reads label, day, month name, a comma and the year.
		string month = TextLocalization.Localize(string.Format("month_{0}", m));
		string date = TextLocalization.Localize("drivers_license_date");
		Date.Value = string.Format("{0} {1} {2}, {3}", date, day, month, year);
	}
}
