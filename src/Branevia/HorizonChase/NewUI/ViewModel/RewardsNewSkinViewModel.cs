/*
 * Shows a reward car, or a car with a new skin, on the unlock screen. Callers choose the reward
 * through SetupNextCarAndSkin, or through SetupGiftSkin, which grants the first gift skin the
 * profile lacks, saves the profile and then calls it. That call stores _nextCar and _nextSkin and
 * sets the visibility flags. OnEnable spawns the stored car with SetNewCar, recoloring it when a
 * skin is set, and OnDisable destroys it again. NextScreen dispatches CarOut and then either
 * returns to the progress controller or disables UI layer 1, depending on a one-shot flag.
 */
using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.LiveTrials;
using Branevia.Messaging;
using Branevia.UI.MVVM;
using Branevia.Util;
using DG.Tweening;
using UnityEngine;
using System;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class RewardsNewSkinViewModel : SingletonViewModel<RewardsNewSkinViewModel>
	{
		public GameObject CarModelParent;
		public Material ShadowMaterial;

		public PropertyBinding<string> CarName;

		public PropertyBinding<bool> QuestionMark;
		public PropertyBinding<Signal> CarIn;
		public PropertyBinding<Signal> CarOut;
		public PropertyBinding<bool> CarRender;
		public PropertyBinding<bool> SkinUnlock;
		public PropertyBinding<bool> CarUnlock;

		public Transform CameraTransform;
		private Vector3 _originalLocalPosition;
		private Quaternion _originalLocalRotation;

		/// <summary>
		/// A one-shot flag: reading it through CallProgressControllerAtTheEnd also resets it.
		/// </summary>
		private bool _callProgressControllerAtTheEnd;

		private string _nextCar;
		private string _nextSkin;


		#region Accessors
		/// <summary>
		/// The getter clears the flag, so a true value is returned once. Setting it true and then
		/// reading it twice gives true, then false.
		/// </summary>
		public bool CallProgressControllerAtTheEnd
		{
			get
			{
				bool call = _callProgressControllerAtTheEnd;

				_callProgressControllerAtTheEnd = false;

				return call;
			}

			set { _callProgressControllerAtTheEnd = value; }
		}
		#endregion


		protected override void Awake()
		{
			base.Awake();

			CacheCameraOriginalTransformData();
		}

		private void OnEnable()
		{
			// Spawns the reward stored by the last SetupNextCarAndSkin call, so that call has to
			// come before the screen is enabled.
			SetNewCar(_nextCar, _nextSkin);
		}

		private void OnDisable()
		{
			ClearCarModels();
		}

		/// <summary>
		/// Both toggles write to the shared CarRender flag, so the one called last decides its
		/// value.
		/// </summary>
		private void ToggleSkinUnlockAssets(bool toggle)
		{
			CarRender.Value = toggle;
			SkinUnlock.Value = toggle;
		}
		private void ToggleCarUnlockAssets(bool toggle)
		{
			CarRender.Value = toggle;
			CarUnlock.Value = toggle;
		}

		public void SetupNextCarAndSkin(bool hasUnlocked = false, string car = "", string skin = "")
		{
			// With no unlock, every reward asset is hidden and the question mark is shown. The
			// stored car and skin keep their previous values.
			if (!hasUnlocked)
			{
				ToggleSkinUnlockAssets(false);
				ToggleCarUnlockAssets(false);
				QuestionMark.Value = true;
				return;
			}

			// An empty skin means a whole car was unlocked, so the car assets are shown; otherwise
			// the skin assets are shown.
			if (string.IsNullOrEmpty(skin))
				ToggleCarUnlockAssets(true);
			else
				ToggleSkinUnlockAssets(true);

			QuestionMark.Value = false;
			_nextCar = car;
			_nextSkin = skin;
			Debug.Log("Setting Up new Reward: " + _nextCar + " " + _nextSkin);
		}

		public void SetupGiftSkin()
		{
			string giftSkin = string.Empty;
			// Gift skins are checked in list order. Only the first one missing from the profile is
			// granted, and when the profile already has all of them nothing is set up.
			foreach (UnlockableSkin it in Branevia.Pattern.Singleton.SingletonResourceScriptableObject<UnlockableSkinsData>.Instance.GiftSkins)
			{
				if (UserProfilePersistence.Instance.UserProfile.CloudData.UnlockedSkins.Find(x => x.SkinId == it.SkinId) == null)
				{
					giftSkin = it.SkinId;

					// Seconds since the Unix epoch in UTC, truncated to a long when the unlock
					// record is created.
					double unixSeconds = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
					UnlockableSkin skin = new UnlockableSkin(giftSkin, (long)unixSeconds);
					UserProfilePersistence.Instance.UserProfile.CloudData.UnlockedSkins.Add(skin);
					Debug.Log("Giving NEW GIFT: " + skin.SkinId);
					UserProfilePersistence.Instance.CommitProfile();
					BraneviaCloudData.SaveToCloud();

					// The car id is the text before the last underscore, so "rally_blue" gives
					// "rally". With no underscore, LastIndexOf returns -1, Max turns that into 0,
					// and Remove(0) leaves an empty string.
					string car = giftSkin.Remove(Math.Max(0, giftSkin.LastIndexOf('_')));

					Instance.SetupNextCarAndSkin(true, car, skin.SkinId);
					return;
				}
			}
		}
		#region Skin
		private void ClearCarModels()
		{
			List<GameObject> childGameObjetToDestroy = new List<GameObject>();
			foreach (Transform child in CarModelParent.transform)
			{
				childGameObjetToDestroy.Add(child.gameObject);
			}

			childGameObjetToDestroy.ForEach(Destroy);
		}

		private void SetNewCar(string carId, string skin)
		{
			var carModel = CarModelDataList.Instance.GetNamedModel(carId);

			// An unknown car id returns before the camera, the profile or the scene are changed,
			// so the screen shows no model.
			if (carModel == null)
			{
				return;
			}
			var prefab = carModel.ModelPrefab;
			
			SetupCameraTransformBasedOnId(carModel);
			var playerCar = UserProfilePersistence.Instance.GetPlayerCar(carModel.ItemId);
			
			if (playerCar != null)
			{
				playerCar.SetUnlockAnimationAsSeen();
			}
			
			var carModelPrefab = Instantiate(prefab);
			
			var lightsTransf = carModelPrefab.transform.Find("root/sub_root/lights");
			if (lightsTransf != null)
			{
				// Like the car screen, this disables the lights on the spawned copy only, so the
				// prefab asset keeps them for every later instance.
				lightsTransf.GetComponent<MeshRenderer>().enabled = false;
			}
			else
			{
				Debug.LogWarning($"[RewardsNewCarViewModel] FrontLight from car {prefab.name} not found");
			}

			// With no skin, only the car name is shown. In Live Trials the skin part comes from
			// the season's PrizeSkin instead of the skin passed in; otherwise it reads as "car
			// name : skin name".
			if(string.IsNullOrEmpty(skin))
			CarName.Value = TextLocalization.Localize($"{carId}_name");
			else if (StaticData.SelectedGameMode == Model.Game.EGameMode.LiveTrials)
			{
				CarName.Value = TextLocalization.Localize($"{carId}_name") + " : " + TextLocalization.Localize($"{LiveTrialsSeason.Instance.PrizeSkin}_name");
			}
			else
			{
				CarName.Value = TextLocalization.Localize($"{carId}_name") + " : " + TextLocalization.Localize($"{skin}_name");
			}
		
			TransformUtils.ChangeLayersRecursively(carModelPrefab.transform, LayerMask.NameToLayer("NewCar"));
			TransformUtils.SetParent(carModelPrefab.transform,CarModelParent.transform);
			
			var shadowTransform = carModelPrefab.transform.Find("shadow");
			if (shadowTransform != null)
			{
				var shadowTransformRenderer = shadowTransform.GetComponent<MeshRenderer>();
				if (shadowTransformRenderer != null)
				{
					shadowTransformRenderer.sharedMaterial = ShadowMaterial;
				}
			}


			// Recoloring runs after the copy is parented and moved to its layer, and only when a
			// skin is given.
			if (!string.IsNullOrEmpty(skin))
				CarColorDataList.Instance.ChangeCarColor(carModelPrefab.transform, skin);
		}

		private void CacheCameraOriginalTransformData()
		{
			_originalLocalPosition = CameraTransform.localPosition;
			_originalLocalRotation = CameraTransform.localRotation;
		}

		private void SetupCameraTransformBasedOnId(CarModel carModel)
		{
			if (carModel.OverrideCameraPosition)
			{
				var pos = carModel.CarUnlockCameraPosition;
				var rot = carModel.CarUnlockCameraRotation;

				CameraTransform.DOLocalMove(pos, 1f);
				CameraTransform.DOLocalRotateQuaternion(Quaternion.Euler(rot), 1f);
			}
			else
			{
				CameraTransform.localPosition = _originalLocalPosition;
				CameraTransform.localRotation = _originalLocalRotation;
			}
		}

		#endregion

		#region Buttons
		public void NextScreen()
		{
			// Reading the property clears the flag, so only the first NextScreen after it was set
			// reaches the progress controller.
			if (CallProgressControllerAtTheEnd)
			{
				CarOut.Value.Dispatch();
				StaticData.CurrentProgressController.FinishSkinUnlock();
			}
			else
			{
				CarOut.Value.Dispatch();
				// Without the flag, the screen is closed by disabling UI layer 1 instead of
				// advancing progress.
				UIStateManager.DisableLayer(1);
			}
		}
		#endregion
	}
}
