/*
 * Shows the 3D model of a newly unlocked car. Each time the object is enabled, Init picks the
 * first player car whose unlock animation is not yet seen, falling back to "cruiser", and
 * SetNewCar spawns that car's prefab under CarModelParent, marks its animation seen and calls
 * OnUnlockedCar 1.5 seconds later. Awake caches the camera's local pose so cars without a camera
 * override can return to it, and disabling the object destroys the spawned model.
 */
using System;
using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using Branevia.UI.MVVM;
using DG.Tweening;
using UnityEngine;
using Branevia.Util;
using Branevia.HorizonChase.LiveTrials;
using Branevia.HorizonChase.Model.Game;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class RewardsNewCarViewModel : SingletonViewModel<RewardsNewCarViewModel>
	{
	
		public GameObject CarModelParent;
		public Material ShadowMaterial;

		public PropertyBinding<string> CarName;
		
		public Action OnUnlockedCar;
		
		public Transform CameraTransform;
		/// <summary>
		/// Captured once in Awake and used as the reset pose for cars that do not override the
		/// camera.
		/// </summary>
		private Vector3 _originalLocalPosition;
		private Quaternion _originalLocalRotation;
		
		protected override void Awake()
		{
			base.Awake();

			CacheCameraOriginalTransformData();
		}
		
		private void OnEnable()
		{
			Init();
		}
		
		private void OnDisable()
		{
			ClearCarModels();
		}
		
		
		private void Init()
		{
			// Clearing first keeps a single spawned model under CarModelParent before a new one is
			// added.
			ClearCarModels();
			
			var playerCars = UserProfilePersistence.Instance.GetAllPlayerCars();
			for (var i = 0; i < playerCars.Count; i++)
			{
				var playerCar = playerCars[i];
				// The first unseen car in list order wins, and the loop returns as soon as it
				// finds one.
				if (!playerCar.HasSeenUnlockAnimation())
				{
					SetNewCar(playerCar.BaseGameItemId);
					return;
				}
			}

			Debug.Log("[RewardsNewCarViewModel] No car setup to appear, using Cruiser");
			SetNewCar("cruiser");
		}
		
		private void ClearCarModels()
		{
			// Children are collected into a list first and then passed to Destroy one by one.
			List<GameObject> childGameObjetToDestroy = new List<GameObject>();
			foreach(Transform child in CarModelParent.transform)
			{
				childGameObjetToDestroy.Add(child.gameObject);
			}

			childGameObjetToDestroy.ForEach(Destroy);
		}
		
		///////////////////////////////
		// Skin and Car Settings
		
		private void SetNewCar(string carId)
		{
			var carModel = CarModelDataList.Instance.GetNamedModel(carId);
			var prefab = carModel.ModelPrefab;
			
			SetupCameraTransformBasedOnId(carModel);
			
			// When no player car matches the model's item id, nothing is marked as seen but the
			// model is still shown.
			var playerCar = UserProfilePersistence.Instance.GetPlayerCar(carModel.ItemId);
			
			if (playerCar != null)
			{
				playerCar.SetUnlockAnimationAsSeen();
			}
			
			var carModelPrefab = Instantiate(prefab);
			
			var lightsTransf = carModelPrefab.transform.Find("root/sub_root/lights");
			if (lightsTransf != null)
			{
				// This edits the spawned copy only, so the prefab asset keeps its lights for
				// every later instance.
				lightsTransf.GetComponent<MeshRenderer>().enabled = false;
			}
			else
			{
				Debug.LogWarning($"[RewardsNewCarViewModel] FrontLight from car {prefab.name} not found");
			}
			
			// The localization key is the model's ItemName plus "_name", so an ItemName of
			// "cruiser" looks up "cruiser_name".
			CarName.Value = TextLocalization.Localize($"{carModel.ItemName}_name");

		
			
			// Every object in the hierarchy moves to the NewCar layer, and the copy is then
			// parented under CarModelParent, where ClearCarModels will find it later.
			TransformUtils.ChangeLayersRecursively(carModelPrefab.transform, LayerMask.NameToLayer("NewCar"));
			TransformUtils.SetParent(carModelPrefab.transform,CarModelParent.transform);
			
			var shadowTransform = carModelPrefab.transform.Find("shadow");
			if (shadowTransform != null)
			{
				var shadowTransformRenderer = shadowTransform.GetComponent<MeshRenderer>();
				if (shadowTransformRenderer != null)
				{
					// Setting sharedMaterial swaps the material reference on this instance's
					// renderer without creating a separate material copy for it.
					shadowTransformRenderer.sharedMaterial = ShadowMaterial;
				}
			}

			// at the end of the unlock rotation animation, call the following
			EventProxy.InvokeLater(1.5f,() => OnUnlockedCar.SafeCall());
		}
		
		private void CacheCameraOriginalTransformData()
		{
			_originalLocalPosition = CameraTransform.localPosition;
			_originalLocalRotation = CameraTransform.localRotation;
		}

		private void SetupCameraTransformBasedOnId(CarModel carModel)
		{
			// Overriding cars tween the camera to their pose over one second; the other cars snap
			// back to the cached pose at once, undoing any earlier override.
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
		
		
		////////////////
		//BUTTONS
		public void NextScreen() {
			// Hands control back to the current progress controller to end the car reward step.
			StaticData.CurrentProgressController.FinishCarReward();
		}
	}
}
