/*
 * Turns the game into a retail demo. One persistent instance waits a second, sets the demo flag
 * and subscribes to view-model, validator and car-label events. Those handlers lock modes, relabel
 * locked content as "not available", grant fixed cars, cups, cities, races and a tournament, and
 * play a promotional video. Granting walks cups, then their cities, then their races, filtered by
 * the whitelists below and by token costs.
 */
using DG.Tweening;
using System;
using System.Linq;
using com.branevia.platform;
using UnityEngine;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.UI.MVVM;
using static Branevia.UI.MVVM.ViewModel;
using UnityEngine.UI;

public class DemoRetailManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to reach Start; any later copy destroys its own GameObject.
    /// </summary>
    public static DemoRetailManager Instance;

    #region Test
    public RuntimeAnimatorController WorldAnimController;
    public Image VideoImage;
    /// <summary>
    /// Stays false until SetAsDemo runs; SetCityUnlockCost, SetModeSelectionDemo and
    /// SetDemoValidation do nothing while it is false.
    /// </summary>
    private bool _isDemo = false;

    /// <summary>
    /// Set only when the video starts from an upgrade confirmation, so ContinueGameAfterVideo knows
    /// to record the video as seen before clearing the flag.
    /// </summary>
    private bool _playingVideoFromUpgrade;
    #endregion Test

    /// <summary>
    /// Cars whose condition label is left unchanged; every other car id gets the "not available"
    /// label.
    /// </summary>
    private static readonly string[] _carsInDemo = new string[]
    {
        "bliss",
    };

    /// <summary>
    /// The whitelists are matched against item ids by exact, case-sensitive string equality.
    /// </summary>
    private static readonly string[] _cupsInDemoCampaign = new string[]
    {
        "01_california"
    };

    private static readonly string[] _citiesInDemoCampaign = new string[]
    {
        "01_san_francisco",
        "02_sequoia_national_park",
        "03_los_angeles",
        "04_death_valley"
    };

    public static readonly string[] RacesInDemoCampaign = new string[]
    {
        "san_francisco_01",
        "sequoia_national_park_01",
        "los_angeles_01",
        "death_valley"
    };

    public static readonly string[] TournamentsInDemo = new string[]
    {
        "04_south_africa_tournament_easy"
    };

    /// <summary>
    /// Base names for the clip file names below. For example, ClipFullNameSteamEn formats to
    /// "HCturbo_accolades_demo_high_steam_en.webm", while the Switch name uses the HD base.
    /// </summary>
    private const string _clipName   = "HCturbo_accolades_demo_high";
    private const string _clipNameHD = "HCturbo_accolades_demo_hd";


    public const string ClipAudioName = "HCturbo_accolades_demo_high_audio";

    public static string ClipAudioFullName => string.Format("{0}.wav", ClipAudioName);

    public static string ClipFullNamePs4Br => string.Format("{0}_ps4_br.mp4", _clipName);
    public static string ClipFullNamePs4En => string.Format("{0}_ps4_en.mp4", _clipName);
    public static string ClipFullNamePs4Europe => string.Format("{0}_ps4_PEGI.mp4", _clipName);
    public static string ClipFullNameSwitch => string.Format("{0}_switch.mp4", _clipNameHD);
    public static string ClipFullNameSteamBr => string.Format("{0}_steam_br.webm", _clipName);
    public static string ClipFullNameSteamEn => string.Format("{0}_steam_en.webm", _clipName);

    public static void Init()
    {
    }

    /// <summary>
    /// Only the first instance survives, and it is kept across scene loads. SetAsDemo runs one
    /// second later through EventProxy.InvokeLater, so no demo handler is subscribed during that
    /// first second.
    /// </summary>
    private void Start()
    {
        if ( Instance != null )
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        Branevia.Util.EventProxy.InvokeLater( 1.0f, SetAsDemo );
    }

    private void Update()
    {
        // Checked every frame: while the system overlay is up and MODE_SELECTION is active, the
        // mode lock values are reapplied.
        if (InputHandler.Instance.Platform.IsSystemOverlayActive && UIStateManager.IsStateActive("MODE_SELECTION"))
        {
            SetModeSelectionDemo();
        }
    }

    #region ItemContainerList

    private bool IsCupInDemo(string itemId)
    {
        for (int i = 0; i < _cupsInDemoCampaign.Length; ++i)
        {
            if (_cupsInDemoCampaign[i] == itemId)
            {
                return true;
            }
        }
        return false;
    }

    private bool IsCityInDemo(string itemId)
    {
        for (int i = 0; i < _citiesInDemoCampaign.Length; ++i)
        {
            if (_citiesInDemoCampaign[i] == itemId)
            {
                return true;
            }
        }
        return false;
    }

    private bool IsRaceInDemo(string itemId)
    {
        for (int i = 0; i < RacesInDemoCampaign.Length; ++i)
        {
            if (RacesInDemoCampaign[i] == itemId)
            {
                return true;
            }
        }
        return false;
    }

    #endregion ItemContainerList

    #region Bindings for MVVM

    private void SetAsDemo()
    {
        // The flag is set first because SetCityUnlockCost, called next, returns early while it is
        // false.
        _isDemo = true;

        // Lowers Death Valley's token cost to 300; ValidateCities later compares that cost with
        // the player's tokens.
        SetCityUnlockCost("04_death_valley", 300);

        #region Localized Text

        SingletonViewModel<LoadingViewModel>.Instance.SetTipsForDemo(13);

        #endregion Localized Text

        SingletonViewModel<ModeSelectionViewModel>.Instance.OnEnableModeSelection += SetModeSelectionDemo;

        PlayerItemValidator.OnValidate += SetDemoValidation;
        SingletonViewModel<TrackSelectionManager>.Instance.OnSetupTrackButtons += SetTrackSelectionDemoLabels;

        SingletonViewModel<PodiumViewModel>.Instance.OnTournamentBackToMenu += PlayDemoVideo;

        SingletonViewModel<RewardsSelectUpgradeBaseViewModel>.Instance.OnConfirmedUpgrade += PlayDemoVideoAfterUpgradeInstalled;

        // The same label handler is attached to each car in all three of CarSelectionManager's
        // lists.
        foreach (var car in CarSelectionManager.Instance.FullList)
        {
            car.OnChangedConditionLabel += SetDemoLabelForCars;
        }

        foreach (var car in CarSelectionManager.Instance.HalfList)
        {
            car.OnChangedConditionLabel += SetDemoLabelForCars;
        }

        foreach (var car in CarSelectionManager.Instance.QuarterList)
        {
            car.OnChangedConditionLabel += SetDemoLabelForCars;
        }

        SingletonViewModel<TournamentRacesViewModel>.Instance.OnSelectedCup += SetDemoLabelUpper;
        SingletonViewModel<UICanvasViewModel>.Instance.OnSelectedMode += SetDemoLabelLower;
    }

    /// <summary>
    /// Finds the city by ItemId with FirstOrDefault and overwrites its TokenCost; an unknown id
    /// changes nothing.
    /// </summary>
    private void SetCityUnlockCost(string itemId, int tokenCost)
    {
        if (!_isDemo)
        {
            return;
        }

        var cities = GameItemContainer.Instance.GetCitiesList();

        var wantedRace = cities.FirstOrDefault(c => c.ItemId == itemId);

        if (wantedRace != null)
        {
            wantedRace.TokenCost = tokenCost;
        }
    }

    private void SetModeSelectionDemo()
    {
        if (!_isDemo)
        {
            return;
        }

        SingletonViewModel<ModeSelectionViewModel>.Instance.TournamentLocked.Value = false;
        SingletonViewModel<ModeSelectionViewModel>.Instance.EnduranceLocked.Value = true;
        SingletonViewModel<ModeSelectionViewModel>.Instance.ShowBuy.Value = true;
    }

    /// <summary>
    /// Runs on PlayerItemValidator.OnValidate with the player's token count. In order, it unlocks
    /// "bliss" against the tokens, gives "cruiser" and "infinity", grants the whitelisted cups with
    /// their cities and races, sets the pending-upgrade flag, and then unlocks Easy tournament mode
    /// and the South Africa cup for it.
    /// </summary>
    private void SetDemoValidation( int tokens )
    {
        if (!_isDemo)
        {
            return;
        }

        PlayerItemValidator.UnlockCarWithToken( tokens, "bliss");
        PlayerItemValidator.GiveCar("cruiser");
        PlayerItemValidator.GiveCar("infinity");

        // First Demo
        ValidateCups( tokens );
        ValidateUpgrades();

        // Unlock South Africa, Tournament, Easy
        UserProfilePersistence.Instance.UnlockTournamentMode( UserProfile.ETournamentMode.Easy );
        UserProfilePersistence.Instance.UnlockCupForTournament( "04_south_africa", UserProfile.ETournamentMode.Easy );
    }

    /// <summary>
    /// After 0.2 seconds, each active track template that has an unlock-condition text gets the
    /// uppercased localized "demo_not_available" string, and that text object loses its
    /// CanvasGroup.
    /// </summary>
    private void SetTrackSelectionDemoLabels()
    {
        Branevia.Util.EventProxy.InvokeLater( 0.2f, () =>
        {
            foreach (var trackSelectionTemplate in SingletonViewModel<TrackSelectionManager>.Instance.ActiveTemplates)
            {
                if (trackSelectionTemplate.UnlockConditionText != null)
                {
                    trackSelectionTemplate.UnlockConditionText.text = TextLocalization.Localize("demo_not_available").ToUpper();
                    Destroy(trackSelectionTemplate.UnlockConditionText.GetComponent<CanvasGroup>());
                }
            }
        });
    }

    private void SetDemoLabelUpper( PropertyBinding<string> property )
    {
        property.Value = TextLocalization.Localize( "demo_not_available" ).ToUpperInvariant();
    }

    private void SetDemoLabelLower( PropertyBinding<string> property )
    {
        property.Value = TextLocalization.Localize( "demo_not_available_nocaps" );
    }

    /// <summary>
    /// For example, "bliss" keeps its label, while "cruiser" or any other id gets the uppercase
    /// "not available" text.
    /// </summary>
    private void SetDemoLabelForCars( PropertyBinding<string> property, string carItemId )
    {
        if ( !_carsInDemo.Contains( carItemId ) )
        {
            SetDemoLabelUpper( property );
        }
    }

    #endregion Bindings for MVVM

    #region Video
    /// <summary>
    /// The first confirmed upgrade plays the video and sets the flag that records it as seen. After
    /// that, the normal OnAfterUpgradeInstalled flow runs instead. When the video ends,
    /// ContinueGameAfterVideo returns to the menu and does not call OnAfterUpgradeInstalled.
    /// </summary>
    private void PlayDemoVideoAfterUpgradeInstalled()
    {
        if (UserProfilePersistence.Instance.HasSeenDemoVideo())
        {
            Branevia.HorizonChase.Data.StaticData.GameModeData.OnAfterUpgradeInstalled();
        }
        else
        {
            _playingVideoFromUpgrade = true;
            PlayDemoVideo();
        }
    }

    private bool ShouldPlayBrazilVideo()
    {
        return TextLocalization.CurrentLanguage == "pt";
    }

    public void PlayDemoVideo()
    {
        // Only the Steam clips are picked here: the Brazilian one when the language code is
        // exactly "pt", otherwise the English one.
        string clipName = ShouldPlayBrazilVideo() ? ClipFullNameSteamBr : ClipFullNameSteamEn;

        SwitchLog.Log("Attempting to Play Video: " + clipName);
        SingletonViewModel<VideoPlayerViewModel>.Instance.PlayVideo(clipName, ContinueGameAfterVideo);
    }

    private void ContinueGameAfterVideo()
    {
        // A video started from the podium does not mark the video as seen; only the upgrade path
        // does.
        if ( _playingVideoFromUpgrade )
        {
            UserProfilePersistence.Instance.SetHasSeenDemoVideo();
            _playingVideoFromUpgrade = false;
        }

        // Sets HasReconfiguredPlayers before going back to the menu and resetting the world
        // animation to its main-menu state.
        Branevia.HorizonChase.Data.StaticData.HasReconfiguredPlayers = true;

        UIStateManager.BackToMenu();
        WorldAnimationViewModel.ResetToMainMenuState();
    }

    #endregion Video

    #region Validation

    /// <summary>
    /// Acts only when the player owns no upgrades. The pending flag is then true when any upgrade
    /// is deserved: 2 deserved and 0 owned gives true, and 0 deserved gives false. With one or more
    /// owned upgrades nothing changes.
    /// </summary>
    public static void ValidateUpgrades()
    {
        int numberOfUnlockableUpgrades = GameCompletionUtils.GetNumberOfDeservedUpgrades();
        var numberOfPlayerUpgrades = PlayerItemContainer.Instance.GetPlayerItemsByType<com.branevia.retroracers.model.item.player.upgrade.PlayerUpgrade>().Count();

        bool isFirstOpportunityUpgrade = numberOfUnlockableUpgrades > numberOfPlayerUpgrades;

        if ( numberOfPlayerUpgrades < 1 )
        {
            UserProfilePersistence.Instance.SetPendingUpgrade( isFirstOpportunityUpgrade );
        }
    }

    /// <summary>
    /// Handles each whitelisted cup in order. If a cup's TokenCost exceeds the tokens, the whole
    /// loop stops, not just that cup. A missing PlayerCup is created, added, marked as seen and
    /// reported to telemetry. LastUnlockedCup is set and cities are validated even when the cup was
    /// already owned.
    /// </summary>
    private void ValidateCups( int tokens )
    {
        for ( int i = 0; i < _cupsInDemoCampaign.Length; ++i )
        {
            var cup = GameItemContainer.Instance.GetItemsOfType<com.branevia.retroracers.model.item.game.cup.Cup>().FirstOrDefault(c => c.ItemId == _cupsInDemoCampaign[i]);

            if (cup.TokenCost > tokens)
            {
                return;
            }

            var playerCup = PlayerItemContainer.Instance.GetPlayerItem<com.branevia.retroracers.model.item.player.cup.PlayerCup>(cup.ItemId);

            if ( playerCup == null )
            {
                playerCup = new com.branevia.retroracers.model.item.player.cup.PlayerCup( cup );
                UserProfilePersistence.Instance.AddPlayerCupToUserProfile( playerCup );

                Debug.Log( string.Format( "Giving PlayerCup:{0}", cup.ItemId ) );

                playerCup.SetUnlockAnimationAsSeen();

                TelemetryManager.DispatchCupUnlocked(cup.ItemId);
            }
            UserProfilePersistence.Instance.UserProfile.LastUnlockedCup = cup.ItemId;
            ValidateCities( cup, tokens );
        }
    }

    /// <summary>
    /// Walks the cup's CityIds in order, skipping cities outside the whitelist and, unless
    /// overrideUnlockFirstRace is true, any city whose TokenCost exceeds p_tokens. An equal cost
    /// passes, so Death Valley at 300 unlocks with 300 tokens but not with 299. Races are validated
    /// for every city that passes, whether it was owned before or not.
    /// </summary>
    public void ValidateCities( com.branevia.retroracers.model.item.game.cup.Cup cup, int p_tokens, bool overrideUnlockFirstRace  = false )
    {
        for ( int i = 0; i < cup.CityIds.Count; ++i )
        {
            if ( !IsCityInDemo( cup.CityIds[i] ) )
                continue;

            var city = GameItemContainer.Instance.GetGameItem<com.branevia.retroracers.model.item.game.city.City>(cup.CityIds[i]);

            if ( city.TokenCost > p_tokens && !overrideUnlockFirstRace )
                continue;

            var playerCity = PlayerItemContainer.Instance.GetPlayerItem<com.branevia.retroracers.model.item.player.city.PlayerCity>(cup.CityIds[i]);

            if ( playerCity == null )
            {
                playerCity = new com.branevia.retroracers.model.item.player.city.PlayerCity(city);
                UserProfilePersistence.Instance.AddPlayerCityToUserProfile( playerCity );
            }
            ValidateRaces( city );
        }
    }

    /// <summary>
    /// Handles each race in RacesIds order and skips races that are not whitelisted or already
    /// owned. A race unlocks if it is entry 0, or if the previous RacesIds entry, whitelisted or
    /// not, has a player record with BestPosition 1 to 5; a BestPosition of 0 counts as no result.
    /// For i = 0 the clamp picks the race itself, so only the i == 0 test unlocks it.
    /// </summary>
    private void ValidateRaces( com.branevia.retroracers.model.item.game.city.City p_city )
    {
        for ( int i = 0; i < p_city.RacesIds.Count; ++i )
        {
            if ( !IsRaceInDemo( p_city.RacesIds[i] ) )
            {
                continue;
            }

            var race = GameItemContainer.Instance.GetGameItem<com.branevia.retroracers.model.item.game.race.Race>(p_city.RacesIds[i]);
            var playerRace = PlayerItemContainer.Instance.GetPlayerItem<com.branevia.retroracers.model.item.player.race.PlayerRace>(race.ItemId);

            if ( playerRace != null )
            {
                continue;
            }

            var lastRace = GameItemContainer.Instance.GetGameItem<com.branevia.retroracers.model.item.game.race.Race>(p_city.RacesIds[Mathf.Clamp( i - 1, 0, p_city.RacesIds.Count )]);

            var lastPlayerRace = PlayerItemContainer.Instance.GetPlayerItem<com.branevia.retroracers.model.item.player.race.PlayerRace>(lastRace.ItemId);

            bool canUnlockRace = lastPlayerRace != null && lastPlayerRace.BestPosition != 0 && lastPlayerRace.BestPosition <= 5;

            if ( canUnlockRace || i == 0 )
            {
                playerRace = new com.branevia.retroracers.model.item.player.race.PlayerRace(race);
                // Races in bonus cities are added without marking the unlock animation as seen.
                if ( !p_city.IsBonus )
                {
                    playerRace.SetUnlockAnimationAsSeen();
                }
                UserProfilePersistence.Instance.AddPlayerRaceToUserProfile( playerRace );
            }
        }
    }

    #endregion Validation
}
