/*
 * Describes one live-trials race: the game race it maps to, its descriptions and leaderboard id,
 * its car and gameplay overrides, and the music, environment animation and textures it uses. In
 * the editor, OnBeforeSerialize copies the names of the assigned asset references into the string
 * id fields. At run time LoadAssetsRoutine turns those ids back into assets, taking music from the
 * built-in list first and otherwise from the season's asset bundle. Validate collects
 * editor-facing error lines and requires a ValidateRaceItemId call after the id last changed,
 * which CheckRaceItemIdEdit tracks. LoadImages fetches the race and mode icons and raises a
 * callback when each one arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.Replay.Util;
using Branevia.Pattern.Singleton;
using Branevia.Util;
using com.branevia.retroracers.model.item.game.race;
using UnityEngine;

namespace Branevia.HorizonChase.LiveTrials
{
    public class LiveTrialsRace:MonoBehaviour,ISerializationCallbackReceiver
    {

        public enum BaseDropdown
        {
            InheritFromSeason,
            No,
            Yes
        }

        public enum CoinGameplayModifiers
        {
            NoCoins,
            RaceCoins,
            NitroCoins,
            GoldenCoin
        }

        /// <summary>
        /// Inclusive bounds that Validate applies to OnlineLeaderboardId; for example 200 or 513
        /// add an error line, while 201 and 512 pass.
        /// </summary>
        public const int MinOnlineLeaderboardId = 201;
        public const int MaxOnlineLeaderboardId = 512;

		public string RaceItemId;
		public string RaceName;
		public List<string> RaceDescriptions = new List<string>();
		public string RaceModeName;
        public string RaceIconUrl;
        public string RaceModeIconUrl;

        public int OnlineLeaderboardId;

        public string PrizeSkin;

        /// <summary>
        /// Not serialized, so it is filled only at run time by SetRaceSprite or the image load
        /// handlers.
        /// </summary>
        [NonSerialized]
        public Texture2D RaceSprite;
        [NonSerialized]
        public Texture2D ModeSprite;

        /// <summary>
        /// Set only by SetRaceSprite; the download handlers assign RaceSprite without touching this
        /// flag.
        /// </summary>
        public bool LoadedSprite { get; private set; }

	    [HideInInspector] 
		public bool EditCarsAvailability;
		public bool EditCarsBanned;

        [CarModel]
		public List<string> AvailableCars;

	    [CarModel]
        public List<string> CarsBanned;

		public BalanceOverride BalanceOverride;

		public bool NoEnemyCars;
		public bool PlayersDontCollide;
		public bool PlayersStartTogether;
		public bool MirrorMode;
		public bool RetroMode;
		public bool NoHud;
		public bool NoFuelPickups;
		public bool NoNitroPickups;

	    public bool EditFuelAmount;
        public int FuelAmount;

		public bool EditNitroAmount;
        public int NitroAmount;

        [HideInInspector]
        public CoinGameplayModifiers CoinsType;
        
        [HideInInspector]
        public bool EditNumberOfLaps;
        
        public int NumberOfLaps;

        /// <summary>
        /// The backing field is public, so it is serialized and can be written directly, bypassing
        /// the setter's zero rule.
        /// </summary>
        public int _difficulty = 1;
        public int Difficulty
        {
            get
            {
                return _difficulty;
            }
            set
            {
                // Zero is stored as 1, so the setter never leaves the value at 0; negative values
                // are kept as given.
                if (value == 0)
                {
                    _difficulty = 1;
                }
                else
                {
                    _difficulty = value;
                }
            }
        }
        
        public AudioClip Music;
        public AnimationClip Environment;
        public Texture DayTexture;
        public Texture NightTexture;
        public Texture AlphaTexture;

        public List<List<string>> UpgList;
        public bool EditUpgrades;
        public List<string> Upgrades;
        public UnlockRule.RuleEnum UnlockCondition;

        /// <summary>
        /// Not serialized; when true, OnBeforeSerialize leaves the id strings unchanged instead of
        /// overwriting them from the asset references.
        /// </summary>
        [NonSerialized]
        public bool WasLoadedFromJson;

        //////////////////////////////
        // Live trials Debug fields //
        //////////////////////////////

        public void UpdateDebugList()
		{
		}	

	    public bool RaceItemIdValidated = false;

		[HideInInspector]
	    public bool RaceItemIdNeverValidated;

		private string _lastChangeRaceItemId;

        public Action OnRaceImageLoaded;
        public Action OnModeImageLoaded;
        
        /// <summary>
        /// Clears the never-validated flag and marks the id valid only when a race with exactly
        /// this ItemId exists in the game item container.
        /// </summary>
        public void ValidateRaceItemId()
        {
	        RaceItemIdNeverValidated = false;

            Race r = GameItemContainer.Instance.GetRacesList().FirstOrDefault(rr => rr.ItemId == RaceItemId);
            RaceItemIdValidated = (r != null);
        }

	    public bool Validate()
	    {
		    string ignored;
		    return Validate(out ignored);
	    }

	    /// <summary>
	    /// Runs on this component, so the routine stops if its GameObject is deactivated or
	    /// destroyed; callers can yield the returned Coroutine to wait for every asset.
	    /// </summary>
	    public Coroutine LoadAssets()
	    {
		    return StartCoroutine(LoadAssetsRoutine());
	    }

	    private IEnumerator LoadAssetsRoutine()
	    {
			// Read once. The season singleton must already be set, and a null bundle skips every
			// bundle load below.
			var bundle = LiveTrialsSeason.Instance.DataBundle;

			// In extra-campaign mode music is skipped entirely, and Music keeps whatever it
			// already holds.
			if (!string.IsNullOrEmpty(MusicId) && StaticData.SelectedGameMode != EGameMode.ExtraCampaign)
			{
				Music = SingletonResourceScriptableObject<LiveTrialsBuiltInAssets>.Instance.GetMusicMyId(MusicId);

				// The bundle is searched only when the built-in list has no clip with that name.
				if (Music == null && bundle!=null)
				{
					var loadReq = bundle.LoadAssetAsync<AudioClip>(MusicId);
					yield return loadReq;
					// A missing or wrongly typed asset leaves the field null instead of throwing.
					Music = loadReq.asset as AudioClip;
				}					
				
			}

			// The environment and the three textures come only from the bundle, each loaded in
			// turn and only when its id is non-empty.
			if (bundle != null)
			{
				if (!string.IsNullOrEmpty(EnvironmentId))
				{
					var loadReq = bundle.LoadAssetAsync<AnimationClip>(EnvironmentId);
					yield return loadReq;
					Environment = loadReq.asset as AnimationClip;
				}
		   
	
				if (!string.IsNullOrEmpty(DayTextureId))
				{
					var loadReq = bundle.LoadAssetAsync<Texture2D>(DayTextureId);
					yield return loadReq;
					DayTexture = loadReq.asset as Texture2D;
				}
	    
				if (!string.IsNullOrEmpty(NightTextureId))
				{
					var loadReq = bundle.LoadAssetAsync<Texture2D>(NightTextureId);
					yield return loadReq;
					NightTexture = loadReq.asset as Texture2D;
				}
	    
				if (!string.IsNullOrEmpty(AlphaTextureId))
				{
					var loadReq = bundle.LoadAssetAsync<Texture2D>(AlphaTextureId);
					yield return loadReq;
					AlphaTexture = loadReq.asset as Texture2D;
				}
			}
	    }

	    public bool Validate(out string messages)
		{
		    StringBuilder validationMessages = new StringBuilder();

			// Every rule is checked and each failure appends one line, so several messages can be
			// returned together.
			if (RaceItemId == string.Empty)
			{
				validationMessages.AppendLine("- Race Item Id can't be empty.");
			}

			if (RaceName == string.Empty)
			{
				validationMessages.AppendLine("- Race Name can't be empty.");
			}

			if (IsListEmpty(RaceDescriptions))
			{
				validationMessages.AppendLine("- Race Description can't be empty.");
			}

	        if (OnlineLeaderboardId < MinOnlineLeaderboardId || OnlineLeaderboardId > MaxOnlineLeaderboardId)
	        {
				validationMessages.AppendFormat("- Online Leaderboard ID must be between {0} and {1}.\n", MinOnlineLeaderboardId, MaxOnlineLeaderboardId);
	        }

		    // Requires a successful ValidateRaceItemId since the last id change seen by
		    // CheckRaceItemIdEdit.
		    if (!RaceItemIdValidated)
		    {
				validationMessages.AppendLine("- Race Item Id must be successfully validated.");
		    }

		    messages = validationMessages.ToString();
			// The race is valid exactly when no rule added any text.
			return (messages == string.Empty);
		}

		/// <summary>
		/// True when the list has no entries or every entry is the empty string; for example a list
		/// holding one empty string counts as empty, while one non-empty line does not.
		/// </summary>
		private bool IsListEmpty(List<string> list)
		{
			return !(list.Count > 0 && list.Any(l => (l != string.Empty)));
		}

		/// <summary>
		/// When RaceItemId differs from the value seen on the previous call, this records the new
		/// value and drops the validated state. Validate then fails until ValidateRaceItemId runs
		/// again.
		/// </summary>
		public void CheckRaceItemIdEdit()
		{
			if (_lastChangeRaceItemId != RaceItemId)
			{
				_lastChangeRaceItemId = RaceItemId;
				RaceItemIdValidated = false;
				RaceItemIdNeverValidated = true;
			}
		}

		/// <summary>
		/// Used when no icon URL is set: loads the track icon by race id and passes its texture to
		/// the same handler a download would use.
		/// </summary>
		private IEnumerator LoadTrackIconRoutine()
		{
			var loadData = ImageLoader.LoadTrackIcon (RaceItemId);
			yield return loadData;
			this.HandleRaceImageLoaded (loadData.Texture);
		}

		/// <summary>
		/// Each icon is requested only while its texture is null, so calls after loading do
		/// nothing; the track-icon fallback is started through EventProxy rather than this
		/// component's StartCoroutine.
		/// </summary>
		public void LoadImages()
		{
			if (RaceSprite == null)
			{
				if (!string.IsNullOrEmpty (RaceIconUrl))
				{
					AvatarDownloader.LoadAvatar (RaceIconUrl, 0, HandleRaceImageLoaded, false);
				}
				else
				{
					EventProxy.StartCoroutine (LoadTrackIconRoutine ());
				}
			}

			if (ModeSprite == null)
			{
				// The mode icon has no fallback and is requested with RaceModeIconUrl even when
				// that string is empty.
				AvatarDownloader.LoadAvatar(RaceModeIconUrl, 0, HandleRaceModeImageLoaded, false);
			}
		}

        public void SetRaceSprite(Texture2D image)
	    {
            RaceSprite = image;
            this.LoadedSprite = true;
	    }

	    private void HandleRaceImageLoaded(Texture2D texture)
        {
            RaceSprite = texture;
            OnRaceImageLoaded.SafeCall();
	    }

        private void HandleRaceModeImageLoaded(Texture2D texture)
        {
            ModeSprite = texture;
            OnModeImageLoaded.SafeCall();
        }
        
        /// <summary>
        /// Names used at run time to find the assets; OnBeforeSerialize writes them from the asset
        /// references.
        /// </summary>
        public string MusicId, EnvironmentId, DayTextureId, NightTextureId, AlphaTextureId;
        
        private void GetId(UnityEngine.Object obj, ref string result)
        {
            // A missing asset yields an empty id, which the loaders treat as nothing to load.
            result = (obj != null) ? obj.name : string.Empty;
        }

        public void OnBeforeSerialize()
        {
            // Runs only outside play mode and for races not built from JSON, so ids loaded at run
            // time or from JSON are never overwritten; for example a clip named Drive assigned in
            // the inspector puts Drive into MusicId on the next serialization.
            if (!Application.isPlaying && !WasLoadedFromJson)
            {
                GetId(Music, ref MusicId);
                GetId(Environment, ref EnvironmentId);
                GetId(DayTexture, ref DayTextureId);
                GetId(NightTexture, ref NightTextureId);
                GetId(AlphaTexture, ref AlphaTextureId);
            }
        }
        public void OnAfterDeserialize()
        {
        }
    }
}
