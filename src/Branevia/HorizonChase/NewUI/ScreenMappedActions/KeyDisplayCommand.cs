/*
 * Holds string keys that name the commands behind on-screen key displays. As const strings their
 * values are copied into each caller when it is built, so changing a value needs those callers
 * rebuilt. A comparison with == is exact and case-sensitive, so text holding the old value no
 * longer matches.
 */
namespace Branevia.HorizonChase.NewUI.ScreenMappedActions
{
    public static class KeyDisplayCommand
    {
        public const string Skip                    = "skip";
        public const string Back                    = "back";
        public const string Left                    = "left";
        public const string Right                   = "right";
        public const string Progress                = "progress";
        public const string Select                  = "select";
        public const string AbortEndurance          = "abort_endurance";
        public const string Cancel                  = "cancel";
        /// <summary>
        /// These two keep the cancel_ prefix but add a mixed-case suffix, unlike the other keys,
        /// which are all lower case.
        /// </summary>
        public const string CancelNoButton          = "cancel_NoButton";
        public const string CancelStopListening     = "cancel_StopListening";
        /// <summary>
        /// These values are shorter than their names: show_friends and show_global carry no _times.
        /// </summary>
        public const string ShowFriendTimes         = "show_friends";
        public const string ShowGlobalTimes         = "show_global";
        public const string EnableGhost             = "enable_ghost";
        public const string DisableGhost            = "disable_ghost";
        public const string DeleteUser              = "delete_user";
        public const string Edit                    = "edit";
        public const string InspectUpgrades         = "inspect_upgrades";
        public const string InspectUpgradesRight    = "inspect_upgrades_right";
        public const string GoToMap                 = "go_to_map";
        public const string Next                    = "next";
        public const string Resume                  = "resume";
        public const string QuickRestart            = "quick_restart";
        public const string Retry                   = "retry";
        public const string ResetBindings           = "reset_bindings";
        public const string Confirm                 = "confirm";
        public const string QuitFromPopup           = "quit_from_popup";
        public const string ConfirmFromPopup        = "confirm_from_popup";
        public const string ChangeColor             = "change_color";
        /// <summary>
        /// These three values do not follow their names: each ends in _button, and
        /// ShowDriversLicense drops the show_ part.
        /// </summary>
        public const string WhatIsNew               = "what_is_new_button";
        public const string ShowPrize               = "show_prize_button";
        public const string ShowDriversLicense      = "drivers_license_button";
    }
}
