/*
 * Holds one live-trials season: its races (the LiveTrialsRace children), dates, prize car or skin
 * and banner, and applies the current race's overrides to a loaded race. Activate makes this
 * object the static Instance, keeps it across scene loads and subscribes OverrideBeforeLoad and
 * OverrideAfterLoad to the loading manager. The other Override methods are public so callers can
 * run them at later stages of race setup. Every override first checks ValidateCurrentMode, so
 * nothing changes unless LoadLiveTrials or ActivateExtraCampaign has set Enabled and the Instance
 * has races. Each override then reads CurrentRace, which must already be assigned, and
 * UnloadLiveTrials turns retro rendering back off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.Attributes;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.Utils;
using com.branevia.retroracers.model.item.game.race;
using Branevia.Util;
using UnityEngine;

namespace Branevia.HorizonChase.LiveTrials
{
	public class LiveTrialsSeason : MonoBehaviour
	{
		/// <summary>
		/// Static, so it is shared by all seasons; it limits StartBalanceOverride to one
		/// instantiation until LoadLiveTrials or ResetAllOverrides clears it.
		/// </summary>
		public static bool InitializedBalanceOverride { get; protected set; }

		public bool Enabled { get; set; }

		[EnumFlags]
		public ELiveTrialsPlatform Platforms = ELiveTrialsPlatform.All;

		public int SeasonId;
		public string SeasonNameKey;
		public string SeasonDescriptionKey;

		public string SeasonBannerUrl;

		
		public static LiveTrialsSeason Instance { get; set; }

		public bool HasBundle = true;
		public AssetBundle DataBundle { get; set; }

		public UDateTime StartDateTimeUtc;
		public UDateTime EndDateTimeUtc;

		public string PrizeSkin;

		public string PrizeCar;


		[NonSerialized]
		public Texture2D SeasonBanner;

		public List<LiveTrialsRace> RaceList;

		[ReadOnly] 
		public LiveTrialsRace CurrentRace;
        public bool isExtraCampaign;

		public Action OnSeasonBannerLoaded;

		protected SplineMaster _splineMaster;
		protected SplineMaster SplineMaster
		{
			get { return _splineMaster ?? (_splineMaster = FindObjectOfType<SplineMaster>()); }
		}

		public bool HasPrize()
		{
			return HasPrizeCar() || HasPrizeSkin();
		}

		public bool HasPrizeCar()
		{
			return (!string.IsNullOrEmpty(PrizeCar));
		}

		public bool HasPrizeSkin()
		{
			return (!string.IsNullOrEmpty(PrizeSkin));
		}

		public static void Initialize()
		{
			LiveTrialsService.TriggerSeasonDataDownload();
		}

		/// <summary>
		/// Gathers the races before Start, so RaceList is ready when Activate runs.
		/// </summary>
		protected void Awake()
		{
			RefreshRaceList();
		}
		
		public void RefreshRaceList()
		{
            // Extra-campaign seasons keep the RaceList they already have instead of collecting
            // child components.
            if (isExtraCampaign)
            {
                return;
            }
            
			// Includes inactive children, so disabled race objects still count.
			RaceList = GetComponentsInChildren<LiveTrialsRace>(true).ToList();

		}

		protected void Start()
		{
			// A season that starts while another Instance exists does not activate itself, and
			// extra-campaign seasons are not activated here either.
			if (Instance != null)
			{
				return;
			}

            if (!isExtraCampaign)
            {
                Activate();
            }
		}
		
		/// <summary>
		/// Evaluates both checks before combining them, so both profile lookups run every time.
		/// </summary>
		public bool HasUnlockedPrize()
	    {
		    var sk = HasUnlockedSkin();
            var ca = HasUnlockedCar();
            
	        return sk || ca;
	    }
	    
	    public bool HasUnlockedSkin()
	    {
	        return UserProfilePersistence.Instance.UserProfile.CloudData.UnlockedSkins.Find(x => x.SkinId == PrizeSkin) != null;
	    }
	    
	    public bool HasUnlockedCar()
	    {
	        return UserProfilePersistence.Instance.UserProfile.UnlockedCarModels.Contains(PrizeCar);
	    }

		/// <summary>
		/// Re-enables the object, takes over the static Instance and subscribes to the loading
		/// events, but leaves Enabled false so the overrides stay off until LoadLiveTrials.
		/// </summary>
		public void Activate()
		{
			gameObject.SetActive(true);
			Instance = this;

			DontDestroyOnLoad(transform);

			LoadingManager.Instance.OnBeforeLoading += OverrideBeforeLoad;
			LoadingManager.Instance.OnRaceLoadingExit += OverrideAfterLoad;

			Enabled = false;
		}

		public void ActivateExtraCampaign()
		{
			Activate();
			Enabled = true;
		}

		/// <summary>
		/// Unlike Deactivate, this keeps the object active and leaves LoadedSeason as it is.
		/// </summary>
		public void DeactivateExtraCampaign()
		{
			LoadingManager.Instance.OnBeforeLoading -= OverrideBeforeLoad;
			LoadingManager.Instance.OnRaceLoadingExit -= OverrideAfterLoad;

			Enabled = false;
		}

		public void Deactivate()
		{
			LoadingManager.Instance.OnBeforeLoading -= OverrideBeforeLoad;
			LoadingManager.Instance.OnRaceLoadingExit -= OverrideAfterLoad;

			// Clears the service's loaded season only when it points at this season.
			if (LiveTrialsService.LoadedSeason == this)
			{
				LiveTrialsService.LoadedSeason = null;
			}

			gameObject.SetActive(false);

			Enabled = false;
		}

		public void LoadLiveTrials()
		{
			Enabled = true;
			// Allows the next StartBalanceOverride to create the race's balance override again.
			InitializedBalanceOverride = false;
		}

		public void UnloadLiveTrials()
		{
			Enabled = false;
			ResetAllOverrides();
		}

		/// <summary>
		/// Runs only while no banner is cached. With no URL, SeasonBanner stays null and listeners
		/// are still notified.
		/// </summary>
		public void LoadSeasonBanner()
		{
			if (SeasonBanner == null)
			{
				Debug.Log("[LiveTrialsSeason] Download Banner from: " + SeasonBannerUrl);

				if (!string.IsNullOrEmpty(SeasonBannerUrl))
				{
					DownloadHelper.Download(SeasonBannerUrl, 3, 3, (bool success, byte[] data) =>
					{
						// Any exception while building the texture is logged, and
						// OnSeasonBannerLoaded is then not raised.
						try
						{
							// The 1x1 size is only an initial value; LoadImage resizes the texture
							// to the decoded image.
							var tex = new Texture2D(1, 1);
							tex.LoadImage(data);
							tex.wrapMode = TextureWrapMode.Clamp;
							HandleSeasonBannerLoaded(tex);
						}
						catch
						{
							Debug.LogError("[LiveTrialsSeason] Not able to load Banner");
						}
					},"seasonBanner");
				}
				else
				{
					OnSeasonBannerLoaded.SafeCall();
				}
			}
		}

		protected void HandleSeasonBannerLoaded(Texture2D texture)
		{
			SeasonBanner = texture;
			OnSeasonBannerLoaded.SafeCall();
		}

		protected void OverrideBeforeLoad()
		{
			if (!ValidateCurrentMode())
				return;
			
			// Before the scene loads, points StaticData.Race at the game race whose ItemId matches
			// CurrentRace, or at null when none matches.
			StaticData.Race = GameItemContainer.Instance.GetRacesList().FirstOrDefault(r => r.ItemId == CurrentRace.RaceItemId);	
		}

		protected void OverrideAfterLoad()
		{			
			if (!ValidateCurrentMode())
				return;

			// Once loading ends, swaps the environment assets, applies retro rendering and, if
			// enabled, sets the lap count.
			SetEnvironment();
			SetRetroMode();	
			SetNumberOfLaps();
		}

		public void OverrideBeforeInitialization()
		{            
			if (!ValidateCurrentMode())
				return;
		}

		public void OverrideAfterInitialization()
		{
			if (!ValidateCurrentMode())
				return;

			// Each setting applies only when its Edit flag is set on CurrentRace, and it covers
			// the player cars that exist at this point.
			SetFuelAmount();
			SetNitroAmount();
		}

		public void OverrideBeforePlayersInstantiated()
		{
			if (!ValidateCurrentMode())
				return;

			SetNoEnemyCars();
			StartBalanceOverride();
		}

		public void StartBalanceOverride()
		{
			if (!ValidateCurrentMode())
				return;

			// Prevents a second copy when several setup stages call this during one load.
			if (InitializedBalanceOverride)
				return;

			InitializedBalanceOverride = true;

			if (CurrentRace.BalanceOverride != null)
			{
				// The clone is not stored here.
				Instantiate(CurrentRace.BalanceOverride);
			}
		}

		public void ResetAllOverrides()
		{
			CameraPostProcessController.ToggleRetroEnabled(false);

			InitializedBalanceOverride = false;
		}

		protected bool ValidateCurrentMode()
		{
			// Reads Instance.RaceList rather than this season's list, so Instance must be set and
			// must hold at least one race.
			return Enabled && Instance.RaceList.Count > 0;
		}

		protected void SetNoEnemyCars()
		{
			RRApplication.Instance.Configuration.NoEnemyCars = CurrentRace.NoEnemyCars;
		}

		protected void SetEnvironment()
		{
			// Each part is replaced only when its id is set; the resolved asset is written back
			// into CurrentRace and then passed to every track's environment.
			var hasAnimation = !string.IsNullOrEmpty(CurrentRace.EnvironmentId);
			var hasDay = !string.IsNullOrEmpty(CurrentRace.DayTextureId);
			var hasNight = !string.IsNullOrEmpty(CurrentRace.NightTextureId);
			var hasAlpha = !string.IsNullOrEmpty(CurrentRace.AlphaTextureId);

			foreach (TrackManager trackManager in RRApplication.Instance.Tracks)
			{
				if (hasAnimation)
				{
					// Replaces the animation with the track-selection entry of the same name, if
					// there is one; otherwise the previous value stays.
					SetCurrentRaceEnviroment();
					trackManager.Environment.SetAnimation(CurrentRace.Environment);
				}
				
				if (hasDay)
				{
					CurrentRace.DayTexture = SetCurrentRaceEnviromentTexture(CurrentRace.DayTextureId);
					trackManager.Environment.SetDay(CurrentRace.DayTexture);
				}

				if (hasNight)
				{
					CurrentRace.NightTexture = SetCurrentRaceEnviromentTexture(CurrentRace.NightTextureId);
					trackManager.Environment.SetNight(CurrentRace.NightTexture);
				}

				if (hasAlpha)
				{
					CurrentRace.AlphaTexture = SetCurrentRaceEnviromentTexture(CurrentRace.AlphaTextureId);
					trackManager.Environment.SetAlpha(CurrentRace.AlphaTexture);
				}
				
			}
		}
		
		private void SetCurrentRaceEnviroment()
		{	
			var envName = CurrentRace.EnvironmentId;
			var EnvData = TrackSelectionManager.Instance.EnvData;
			
			foreach (var envAnim in EnvData)
			{
				if (envAnim.name == envName)
				{
					CurrentRace.Environment = envAnim;
					break;
				}		
			}
		}

		private Texture SetCurrentRaceEnviromentTexture(string textureId)
		{
			// Only the first matching suffix is cut, so longer suffixes must come before their
			// shorter endings; for example Foo_day_alpha becomes Foo, not Foo_day.
			string[] suffixes = {"_day_alpha", "_night_alpha", "_day_fog", "preeruption_alpha", "_day", "_alpha", "_night", "_alpha2", "_preeruption", "_sunset", "_eruption", "_clear", "_fog"};

			string inputText = textureId;
			foreach (string suffix in suffixes) {
				if (inputText.EndsWith(suffix)) {
					inputText = inputText.Substring(0, inputText.LastIndexOf(suffix));
					break;
				}
			}

			var citiesList = GameItemContainer.Instance.GetCitiesList();
			// The first city whose ItemId contains the stripped name is used; with no match this
			// returns null, and null is stored in CurrentRace.
			var singleCity = citiesList.Find(x => x.ItemId.Contains(inputText));
			if (singleCity == null)
			{
				return null;
			}
			var cityItemId = singleCity.ItemId;
			// Item ids starting with 04 are rewritten to _bonus plus the rest of the id; for
			// example 04abc becomes _bonusabc.
			if (cityItemId.StartsWith("04"))
			{
				cityItemId = "_bonus" + cityItemId.Remove(0, 2);
			}
			var cityId = singleCity.CupId;

			// The path is CupId/cityItemId/textureId, for example cup1/_bonusabc/abc_day; a
			// missing or non-texture resource gives null.
			var path = cityId+"/"+cityItemId+"/"+ textureId;
			return Resources.Load(path) as Texture;
		}

		protected void SetNumberOfLaps()
		{
			if (CurrentRace.EditNumberOfLaps)
			{
				// The race keeps its own lap count unless EditNumberOfLaps is set.
				RRApplication.Instance.RaceDataManager.Data.NumberOfLaps = CurrentRace.NumberOfLaps;
			}
		}

		protected void SetRetroMode()
		{
			CameraPostProcessController.ToggleRetroEnabled(CurrentRace.RetroMode);
		}

		protected void SetFuelAmount()
	    {
            if (CurrentRace.EditFuelAmount)
            {
                foreach (PlayerCar playerCar in RRApplication.Instance.Game.PlayerCars)
                {
                    playerCar.FuelTank.SetFuel(CurrentRace.FuelAmount);
                }
            }
	    }

        protected void SetNitroAmount()
        {
            if (CurrentRace.EditNitroAmount)
            {
                foreach (PlayerCar playerCar in RRApplication.Instance.Game.PlayerCars)
                {
                    playerCar.SetNitroAmount(CurrentRace.NitroAmount);
                }
            }
        }

	    /// <summary>
	    /// Adds each race's coin count plus 100 per race; for example two races with 30 and 40
	    /// coins give 170. Every RaceItemId must resolve to a game item.
	    /// </summary>
	    public int GetMaxScore()
	    {
	        var score = 0;

	        foreach (var race in this.RaceList)
	        {
	            var rr = GameItemContainer.Instance.GetGameItem<Race>(race.RaceItemId);
	            score += rr.NumberOfCoins;
	            score += 100;
	        }

	        return score;
	    }
	}
}
