/*
 * Handles one campaign entry in a menu. Selecting and deselecting set IsSelected. A press opens
 * the matching DLC store for a locked SummerVibes or RookieSeries entry, or for an unlocked entry
 * dispatches OnPressSignal and then runs OnPressCallback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using com.branevia.retroracers.model.item;
using Branevia.UI.MVVM;
using Branevia.Messaging;

public class CampaignItemViewModel : SingletonViewModel<CampaignItemViewModel>
{
	[SerializeField]
	CampainType campaign;
	enum CampainType
	{
		WorldTour,
		SummerVibes,
		RookieSeries,
		ComingSoon
	}

	public PropertyBinding<bool> IsLocked;
	public PropertyBinding<bool> IsSelected;
	public PropertyBinding<Signal> OnPressSignal;

	public Action OnPressCallback;

	public void OnHover()
	{
		
	}

	public void OnPress()
	{
		// Locked WorldTour or ComingSoon entries do nothing when pressed.
		if(IsLocked.Value)
		{
			if(campaign == CampainType.SummerVibes)
			{
				SingletonBehaviour<ExtraContentManager>.Instance.ShowSummerVibesDLCStore();
			}
			else if(campaign == CampainType.RookieSeries)
			{
				SingletonBehaviour<ExtraContentManager>.Instance.ShowRookieSeriesDLCStore();
			}
		}
		else
		{
			// With no callback assigned, the press is ignored and the signal is not dispatched
			// either.
			if(OnPressCallback != null)
			{
				OnPressSignal.Value.Dispatch();
				OnPressCallback.SafeCall();
			}
		}
	}

	public void OnSelect()
	{
		IsSelected.Value = true;
	}

	public void OnDeselect()
	{
		IsSelected.Value = false;
	}
}
