/*
 * Exposes the screen resolution, fullscreen, vsync and anti-aliasing options. It reads the current
 * values from Unity's Screen and QualitySettings and writes choices both to the engine and to the
 * user profile object. PreLoad must run first: it captures the distinct supported resolutions and
 * builds the four rows, which Refresh and RollbackResolution address by position 0 to 3. OnEnable
 * re-reads the live settings and forces each row to match them. A resolution change is applied at
 * once and then confirmed or rolled back through a popup.
 */
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.UI.MVVM;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class GraphicsOptionsViewModel : global::Branevia.UI.MVVM.ViewModel, IPreLoad
	{
		public PropertyBinding<List<OptionsItemModelBinding>> Items;
		/// <summary>
		/// Dropdown indices of the resolution row map directly into this list.
		/// </summary>
		private List<Resolution> _supportedResolutions;
		/// <summary>
		/// Indexed by the anti-aliasing row position: none, 2x, 4x and 8x map to 0, 2, 4 and 8
		/// samples.
		/// </summary>
		private readonly List<int> _antiAliasing = new List<int>{0, 2, 4, 8};

		#region cached production values

		private int _startingResolutionIndex;
		private int _startingFullscreenIndex;
		private int _startingVSyncIndex;
		private int _startingAntialiasingIndex;

		#endregion
		
		#region primary lifecyle methods

		public void PreLoad()
		{
			_supportedResolutions = Screen.resolutions.Distinct().ToList();
			RetrieveProfileData();
			// Names are built in the same order as _supportedResolutions so that row indices line
			// up.
			var resolutionsNames = _supportedResolutions.Select(res => string.Format("{0} x {1}", res.width, res.height)).ToList();
			
			Items.Value = new List<OptionsItemModelBinding>
			{
				new OptionsItemModelBinding("screen_resolution", EOptionsItemType.Dropdown, resolutionsNames, _startingResolutionIndex, HandleResolutionSelected, true, false),
				new OptionsItemModelBinding("fullscreen", EOptionsItemType.LeftRight, new List<string>() { "on", "off" }, _startingFullscreenIndex, HandleFullScreenSelected, true, true),
				new OptionsItemModelBinding("vsync", EOptionsItemType.LeftRight, new List<string>() { "on", "off" }, _startingVSyncIndex, HandleVSyncSelected, true, true),
				new OptionsItemModelBinding("antialiasing", EOptionsItemType.Dropdown, new List<string>() { "none", "2x", "4x", "8x" }, _startingAntialiasingIndex, HandleAntiAliasingSelected, true, false),
			};
		}

		void OnEnable()
		{
			RetrieveProfileData();
			// Refresh relies on Items having been populated by PreLoad.
			Refresh();
		}

		private void RetrieveProfileData()
		{
			_startingResolutionIndex = FindResolutionIndex(GetCurrentResolution());
			_startingFullscreenIndex = FindFullscreenIndex(Screen.fullScreen);
			_startingVSyncIndex = FindVSyncIndex(QualitySettings.vSyncCount);
			_startingAntialiasingIndex = FindAntialiasingIndex(QualitySettings.antiAliasing);
		}

		private void Refresh()
		{
			// This can pass -1 when the current size is not among the supported resolutions.
			Items.Value[0].ForceSelection(FindResolutionIndex(GetCurrentResolution()));
			Items.Value[1].ForceSelection(FindFullscreenIndex(Screen.fullScreen));
			Items.Value[2].ForceSelection(FindVSyncIndex(QualitySettings.vSyncCount));
			Items.Value[3].ForceSelection(FindAntialiasingIndex(QualitySettings.antiAliasing));
		}
		
		#endregion

		#region selection confirmation/rollback
		
		private void HandleResolutionSelected(int index)
		{
			var resolution = _supportedResolutions[index];
			// Keeps the current fullscreen mode. The profile resolution is only written in
			// ConfirmResolution.
			Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
			// asks a confirmation and triggers the confirm resolution method or rollback resolution method accordingly
			UIStateManager.ShowGenericPopup(EPopupType.Resolution, ConfirmResolution, RollbackResolution, null);
		}

		private void HandleFullScreenSelected(int index)
		{
			Screen.fullScreen = (index == 0);
			var profile = UserProfilePersistence.Instance.UserProfile;
			profile.Fullscreen = Screen.fullScreen;
		}

		private void HandleVSyncSelected(int index)
		{
			// FindVSyncValue turns "on" (0) into vSyncCount 1 and "off" (1) into 0.
			QualitySettings.vSyncCount = FindVSyncValue(index);
			var profile = UserProfilePersistence.Instance.UserProfile;
			profile.VSync = QualitySettings.vSyncCount;
		}

		private void HandleAntiAliasingSelected(int index)
		{
			QualitySettings.antiAliasing = _antiAliasing[index];
			var profile = UserProfilePersistence.Instance.UserProfile;
			profile.Antialiasing = QualitySettings.antiAliasing;
		}

		private void ConfirmResolution()
		{
			var profile = UserProfilePersistence.Instance.UserProfile;
			profile.Resolution = GetCurrentResolution();
		}

		private void RollbackResolution()
		{
			// RollbackSelectionIndex gives the row's previous dropdown index. That resolution is
			// reapplied and then the row's selection is restored to match.
			var resolution = _supportedResolutions[Items.Value[0].RollbackSelectionIndex];
			Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
			Items.Value[0].RollbackDropdownSelection();
		}
		
		#endregion

		private Resolution GetCurrentResolution()
		{
			// In fullscreen, the monitor's current mode is used. In windowed mode, the window size
			// is combined with the monitor refresh rate.
			if (Screen.fullScreen)
			{
				return Screen.currentResolution;
			}
			return new Resolution() {width = Screen.width, height = Screen.height, refreshRate = Screen.currentResolution.refreshRate};
		}

		#region value finders

		private int FindResolutionIndex(Resolution res)
		{
			// Only width and height are compared, so the first matching entry wins. The result is
			// -1 if none matches.
			var index = _supportedResolutions.FindIndex(r =>r.height == res.height && r.width == res.width);
			return index;
		}

		private int FindFullscreenIndex(bool value)
		{
			var index = 1;
			if (value)
			{
				index = 0;
			}
			return index;
		}
		
		private int FindVSyncIndex(int value)
		{
			// A vSyncCount of 1 or 2 counts as "on". A value of 0 or anything else counts as
			// "off".
			switch (value)
			{
				case 1:
				case 2:
					return 0;
				default:
					return 1;
			}
		}

		private int FindVSyncValue(int value)
		{
			if (value == 1)
			{
				return 0;
			}
			return 1;
		}
		
		private int FindAntialiasingIndex(int value)
		{
			// Unrecognized sample counts, including 0, map to "none".
			switch (value)
			{
				case 2:
					return 1;
				case 4:
					return 2;
				case 8:
					return 3;
				default:
					return 0;
			}
		}
		#endregion
	}
}
