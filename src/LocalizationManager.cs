/*
 * Static helpers that build localization keys from game values, look them up through
 * TextLocalization and format the results. Some wrap parts of the text in rich-text size or color
 * tags. Lookups for unknown enum values fall back in different ways. The plain difficulty names
 * return an empty string, while the dedicated tournament and endurance versions return
 * "<invalid>".
 */
using System;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.ViewModel;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.upgrade;

public static class LocalizationManager
{
    public static string GetCarName(string model)
    {
        // The key is the model id followed by "_name".
        return TextLocalization.Localize(string.Format("{0}_name", model));
    }

    public static string GetLocalizedTitle(EGameplayTitle title)
    {
        // The key is "playertitle_" followed by the enum name in lowercase.
        return TextLocalization.Localize(string.Format("playertitle_{0}", title.ToString().ToLower()));
    }

    public static string GetPlatformItemName(EPlatformItem platformItem)
    {
        // Always empty here, so the key ends in "_pc". EPlatformItem.Button gives
        // "button_name_pc".
        string platformSuffix = string.Empty;

        return TextLocalization.Localize(string.Format("{0}_name_{1}{2}", platformItem.ToString().ToLowerInvariant(), "pc", platformSuffix));
    }

    public static string GetPressAnyButtonString()
    {
        // The button's localized name is uppercased and placed in the template's first slot.
        return string.Format(TextLocalization.Localize("press_any_button"), GetPlatformItemName(EPlatformItem.Button).ToUpperInvariant());
    }

    public static string GetPlanetCupLocalized(string cupName, int index)
    {
        // Converts the 0-based index for display: index 2 gives "3. " followed by the localized
        // cup name.
        return
            (index + 1) + ". " +
            TextLocalization.Localize(cupName);
    }

    public static string GetGameModeName(EGameMode gameMode)
    {
        return TextLocalization.Localize(string.Format("game_mode_name_{0}", gameMode.ToString().ToLowerInvariant()));
    }

    public static string GetGameModeDescription(EGameMode gameMode)
    {
        return TextLocalization.Localize(string.Format("game_mode_description_{0}", gameMode.ToString().ToLowerInvariant()));
    }
    
    public static string GetPlayerModeDescription(UICanvasViewModel.PlayerModeMenu gameMode)
    {
        string _gameModeTokenValue = string.Empty;

        switch (gameMode)
        {            
            case UICanvasViewModel.PlayerModeMenu.OnePlayer:
                _gameModeTokenValue = "one_player";
                break;

            case UICanvasViewModel.PlayerModeMenu.Multiplayer:
                _gameModeTokenValue = "multiplayer";
                break;

            // Unlisted values leave the token empty, so the key becomes "game_mode_description_".
            default:
                break;
        }

        return TextLocalization.Localize(string.Format("game_mode_description_{0}", _gameModeTokenValue));
    }

    public static string GetCompletionPercentage(int percent)
    {
        return string.Format(TextLocalization.Localize("cup_completion_percentage"), percent);
    }

    public static string GetCompletion(int currentRace, int totalRaces)
    {
        // Each number is padded with a space on both sides: 3 of 12 yields " 3 " and " 12 " in the
        // template.
        string current = string.Format(" {0} ", currentRace);
        string total = string.Format(" {0} ", totalRaces);

        return string.Format(TextLocalization.Localize("race_progress"), current, total);
    }

    public static string GetDifficultyName(UserProfile.ETournamentMode tournamentMode)
    {
        switch (tournamentMode)
        {
            case UserProfile.ETournamentMode.Easy: return TextLocalization.Localize("tournament_easy");
            case UserProfile.ETournamentMode.Medium: return TextLocalization.Localize("tournament_medium");
            case UserProfile.ETournamentMode.Hard: return TextLocalization.Localize("tournament_hard");
            // Unknown difficulties yield an empty string rather than a placeholder.
            default: return string.Empty;
        }
    }

    public static string GetDifficultyName(UserProfile.EEnduranceMode enduranceMode)
    {
        switch (enduranceMode)
        {
            case UserProfile.EEnduranceMode.Races12: return TextLocalization.Localize("endurance_easy");
            case UserProfile.EEnduranceMode.Races36: return TextLocalization.Localize("endurance_medium");
            case UserProfile.EEnduranceMode.RacesAll: return TextLocalization.Localize("endurance_hard");
            default: return string.Empty;
        }
    }

    public static string GetCupName(Cup cup)
    {
        // A null cup yields an empty name rather than a lookup.
        return cup != null ? TextLocalization.Localize(cup.ItemName) : string.Empty;
    }
    
    public static string GetCupAndDifficulty(Cup cup, UserProfile.EEnduranceMode enduranceMode, bool colorize = false)
    {
        string _cupName = GetCupName(cup);
        string _difficultyName = GetDifficultyName(enduranceMode);

        // Wraps only the difficulty part in a color tag; the " > " separator is always added. A
        // null cup therefore yields " > Difficulty".
        if (colorize)
        {
            _difficultyName = _difficultyName.Insert(0, "<color=#a6f6ff>");
            _difficultyName += "</color>";
        }

        return _cupName + " > " + _difficultyName;
    }

    public static string GetCupAndDifficulty(Cup cup, UserProfile.ETournamentMode tournamentMode, bool colorize = false)
    {
        string _cupName = GetCupName(cup);
        string _difficultyName = GetDifficultyName(tournamentMode);

        if (colorize)
        {
            _difficultyName = _difficultyName.Insert(0, "<color=#a6f6ff>");
            _difficultyName += "</color>";
        }

        return _cupName + " > " + _difficultyName;
    }
    
    public static string GetCompoundCupName(Cup cup)
    {
        return string.Format(TextLocalization.Localize("compound_cup_name"), GetCupName(cup));
    }

    public static string GetCityName(com.branevia.retroracers.model.item.game.city.City city)
    {
        return TextLocalization.Localize(city.ItemName);
    }

    public static string GetRaceName(com.branevia.retroracers.model.item.game.race.Race race)
    {
        return TextLocalization.Localize(race.ItemName);
    }

    public static string GetUpgradeName(Upgrade upgrade)
    {
        return TextLocalization.Localize(upgrade.ItemName + "_name");
    }

    public static string GetOrdinalSuffix(int number)
    {
        if (number > 0 && number <= 20)
        {
            // Numbers 1 to 20 map to zero-padded keys, for example 3 gives "_03" and 20 gives
            // "_20".
            return TextLocalization.Localize(string.Format("_{0:0#}", number));
        }
        else
        {
            // Zero, negatives and anything above 20 get the literal "th" with no lookup. For
            // example, 21 gives "th".
            return "th";
        }
    }

    public static string GetOffsetOrdinal(int number)
    {
        // Puts the number first, then the suffix in a smaller green span. For example, 3 gives
        // "3<size=22><color=#00ff00> " followed by the localized "_03" text and the closing tags.
        return string.Format("{0}<size=22><color=#00ff00> {1}</color></size>", number, GetOrdinalSuffix(number));
    }

    public static string InsertOrdinal(string baseTextKey, int number)
    {
        string _base = TextLocalization.Localize(baseTextKey);
        string _offset = GetOffsetOrdinal(number);
        // The ordinal fills the base text's first placeholder.
        return string.Format(_base, _offset);
    }

    public static string GetGhostStatusText(bool enabled, bool locked)
    {
        // Locked takes precedence, so a locked ghost reads as locked even when enabled.
        return TextLocalization.Localize(locked ? "ghost_car_locked" : (enabled ? "ghost_car_on" : "ghost_car_off"));
    }

    internal static string GetOptionsDescription()
    {
        return TextLocalization.Localize("game_mode_description_options");
    }

    public static string GetTournamentDifficultyName(UserProfile.ETournamentMode mode)
    {
        switch (mode)
        {
            case UserProfile.ETournamentMode.Easy:
                return TextLocalization.Localize("tournament_easy");

            case UserProfile.ETournamentMode.Medium:
                return TextLocalization.Localize("tournament_medium");

            case UserProfile.ETournamentMode.Hard:
                return TextLocalization.Localize("tournament_hard");

            default:
                return "<invalid>";
        }
    }

    public static string GetEnduranceDifficultyName(UserProfile.EEnduranceMode mode)
    {
        switch (mode)
        {
            case UserProfile.EEnduranceMode.Races12:
                return string.Format(TextLocalization.Localize("endurance_races"), 12);

            case UserProfile.EEnduranceMode.Races36:
                return string.Format(TextLocalization.Localize("endurance_races"), 36);

            case UserProfile.EEnduranceMode.RacesAll:
                // RacesAll passes the fixed count 109 into the same template used for 12 and 36.
                return string.Format(TextLocalization.Localize("endurance_races"), 109);

            default:
                return "<invalid>";
        }
    }

    public static string GetOnlineRestrictionText(Branevia.HorizonChase.Input.Model.IInputUser user)
    {
        return string.Format(TextLocalization.Localize("online_restriction"), user.Name);
    }

    public static string GetKeyboardDeviceName(Branevia.HorizonChase.Input.Model.EKeyboardSide side)
    {
        return TextLocalization.Localize("keyboard_device_name_" + side.ToString().ToLowerInvariant());
    }

    public static string GetNewProfileName()
    {
        return TextLocalization.Localize("new_player");
    }

    public static string GetNewProfileName(int position)
    {
        return string.Format(TextLocalization.Localize("player_default_name"), position);
    }

    public static string GeGenericPlayerName(int position)
    {
        return string.Format(TextLocalization.Localize("player_name_template"), position);
    }

    public static string GetQuitDescription()
    {
        return TextLocalization.Localize("game_mode_description_quit");
    }

    public static string GetLiveTrialsRaceUnlockConditions(UnlockRule.RuleEnum rule)
    {
        string _rulesDescription = UnlockRuleDescriptions.Instance.GetDescriptionLocalized(rule);

        // Recolors red to white but keeps the closing tag, so the text keeps its color markup.
        if (_rulesDescription.Contains("<color=#ff0000>"))
            _rulesDescription = _rulesDescription.Replace("<color=#ff0000>", "<color=white>");

		return _rulesDescription;
    }

    public static string GetLiveTrialsModeUnlockConditions(UnlockRule.RuleEnum rule)
    {
        string _rulesDescription = UnlockRuleDescriptions.Instance.GetDescriptionLocalized(rule);

        if (_rulesDescription.Contains("<color=#ff0000>"))
        {
            // Removes the red opening tag and every closing color tag, so the text becomes
            // uncolored.
            _rulesDescription = _rulesDescription.Replace("<color=#ff0000>", string.Empty);
            _rulesDescription = _rulesDescription.Replace("</color>", string.Empty);
        }

        return _rulesDescription;
    }

    public static string LocalizeSeasonTime(int days, int hours)
    {
        // Days fill the template's first slot and hours its second.
        return string.Format(TextLocalization.Localize("next_season_time"), days, hours);
    }
}
