/*
 * Downloads localization and then what's-new content at startup, one coroutine after the other. On
 * Switch it first tries both downloads quietly and stops if both are then ready. Otherwise, and on
 * other platforms, it waits until the Steam API flag is set, and on Switch also until the platform
 * reports online, before downloading.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;
using Branevia.HorizonChase.Platform.Steam;
using System;

public static class CurrentBundleVersion
{
    /// <summary>
    /// Returns VersionIOS whatever the platform.
    /// </summary>
    public static string Version { get { return VersionIOS; }  }
    public readonly static string VersionAndroid = "1.4.5.46";
    public readonly static string VersionIOS = "1.4.4.18";
}

public class ContentUpdater : MonoBehaviour
{
	[SerializeField] public LocalizationUpdater Localization;
	[SerializeField] public WhatIsNewUpdater WhatIsNew;


	private IEnumerator Start()
	{	
		if (ConditionalHelper.IsDefined(Define.UNITY_SWITCH))
		{
			yield return StartCoroutine(AttemptSilentDownload());
			
			//If successfully downloaded all the switch content keep going otherwise
			//we will need to await for the online status to become true and then try to
			//download again.
			if (LocalizationUpdater.IsLocalizationLoaded() && WhatIsNewUpdater.IsWhatIsNewImageReady())
			{
				yield break;
			}
		}
		


		yield return StartCoroutine(AwaitPlatformReady());

		yield return StartCoroutine(Localization.Download());
		yield return StartCoroutine(WhatIsNew.Download());
	}

	IEnumerator AttemptSilentDownload()
	{
		ToggleSuppressInternetErrors(true);
		
		yield return StartCoroutine(Localization.Download());
		yield return StartCoroutine(WhatIsNew.Download());
		
		ToggleSuppressInternetErrors(false);
	}

	IEnumerator AwaitPlatformReady()
	{

		yield return new WaitUntil(() =>
		{
			bool ready = true;
				// The lambda is polled once per frame, so the coroutine stays suspended until
				// SteamApiReady becomes true.
				return PlatformManagerSteam.SteamApiReady == ready;
		});
		
		if (ConditionalHelper.IsDefined(Define.UNITY_SWITCH))
		{
			yield return new WaitUntil(() =>
			{
				bool online = true;
				return InputHandler.Instance.Platform.IsOnline == online;
			});
		}
	}

	void ToggleSuppressInternetErrors(bool toggle)
	{
	}

}
