/*
 * Runs the campaign picker, a row of four campaign items moved through with left/right menu input,
 * where submit runs the selected item's press callback. Enabling rebinds the callbacks, restores
 * the remembered selection, scrolls the panel to it and refreshes purchase state, so each extra
 * campaign stays locked unless its content was bought. Each start callback selects a game mode,
 * sets up the extra campaign where needed and changes the UI state. ReturnToModeSelection resets
 * the remembered selection to the first item.
 */
using System.Collections;
using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI;
using Branevia.UI.MVVM;
using Branevia.Util;
using DG.Tweening;
using UnityEngine;

public class CampaignSelectionManager : SingletonViewModel<CampaignSelectionManager>
{
    public CampaignItemViewModel WorldTour;
    public CampaignItemViewModel Extra01;
    public CampaignItemViewModel Extra02;
    public CampaignItemViewModel ComingSoon;

    public Branevia.UI.MVVM.ViewModel.PropertyBinding<string> DLC01LockedText;
    public Branevia.UI.MVVM.ViewModel.PropertyBinding<string> DLC02LockedText;

    /// <summary>
    /// Index into CampaignsList, kept across enables; Awake and ReturnToModeSelection reset it to
    /// 0.
    /// </summary>
    private int _lastSelectedRace;

    private List<CampaignItemViewModel> CampaignsList = new List<CampaignItemViewModel>();

    private void Awake()
    {
        _lastSelectedRace = 0;
    }

    private void OnEnable()
    {
        WorldTour.IsLocked.Value = false;
        WorldTour.OnPressCallback = StartWorldTour;
        Extra01.OnPressCallback = StartSummerVibesCampaign;
        Extra02.OnPressCallback = StartRookieModeCampaign;
        ComingSoon.OnPressCallback = null;

        // The list order is not the field order: Extra02 sits at index 1 and Extra01 at index 2,
        // which decides which items share a scroll position in UpdateUIPosition.
        CampaignsList = new List<CampaignItemViewModel> { WorldTour, Extra02, Extra01, ComingSoon };

        ResetSelections();
        CampaignsList[_lastSelectedRace].OnSelect();
        UpdateUIPosition(_lastSelectedRace);

        CheckPurchases();
    }

    /// <summary>
    /// Purchases are refreshed synchronously before either lock state is read.
    /// </summary>
    public void CheckPurchases()
    {
        SingletonBehaviour<ExtraContentManager>.Instance.RefreshPurchasesSync();
        CheckSummerVibesPurchase();
        CheckRookieSeriesPurchase();
    }

    public void CheckSummerVibesPurchase()
    {
        // Picks one of the four store call-to-action keys and localizes it for the locked label.
        var callToActionKey = ConditionalHelper.ReturnByDefine<string>("ext1_store_call_to_action_steam", "ext1_store_call_to_action_ps4", "ext1_store_call_to_action_switch", "ext1_store_call_to_action_xbox");
        DLC01LockedText.Value = TextLocalization.Localize(callToActionKey);

        Extra01.IsLocked.Value = true;
        var isLocked = !SingletonBehaviour<ExtraContentManager>.Instance.HasPurchasedContent(ExtraContentManager.ContentId.Ext01SummerVibes);
        Extra01.IsLocked.Value = isLocked;
        Debug.Log("[Campaign Selector] Extra01 Locked: " + Extra01.IsLocked);
    }

    public void CheckRookieSeriesPurchase()
    {
        var callToActionKey = ConditionalHelper.ReturnByDefine<string>("ext2_store_call_to_action_steam", "ext2_store_call_to_action_ps4", "ext2_store_call_to_action_switch", "ext2_store_call_to_action_xbox");
        DLC02LockedText.Value = TextLocalization.Localize(callToActionKey);

        Extra02.IsLocked.Value = true;
        var isLocked = !SingletonBehaviour<ExtraContentManager>.Instance.HasPurchasedContent(ExtraContentManager.ContentId.Ext02RookieSeries);
        Extra02.IsLocked.Value = isLocked;
        Debug.Log("[Campaign Selector] Extra02 Locked: " + Extra02.IsLocked);
    }

    private void StartWorldTour()
    {
        EventProxy.StartCoroutine(InternalStartWorldTour());
    }

    /// <summary>
    /// Starts the campaign mode, then waits ten frames (one per yield null) before switching to the
    /// CAMPAIGN state.
    /// </summary>
    private IEnumerator InternalStartWorldTour()
    {
        StaticData.SelectGameMode(EGameMode.Campaign);
        StaticData.StartSelectedGameMode();

        for (var i = 0; i < 10; i++)
        {
            yield return null;
        }

        UIStateManager.ChangeState("CAMPAIGN");
        Debug.Log("[Campaign Selector] Play World Tour");
    }

    private void StartSummerVibesCampaign()
    {
        StaticData.SelectGameMode(EGameMode.ExtraCampaign);
        ExtraCampaignGameModeData.SetCampaignToStart(ExtraCampaign.SummerVibesCampaign);
        StaticData.StartSelectedGameMode();
        UIStateManager.ChangeState("EXTRA_CAMPAIGN");
        Debug.Log("[Campaign Selector] Play Extra Campaign01");
    }

    private void StartRookieModeCampaign()
    {
        StaticData.SelectGameMode(EGameMode.ExtraCampaign);
        ExtraCampaignGameModeData.SetCampaignToStart(ExtraCampaign.RookieModeCampaign);
        StaticData.StartSelectedGameMode();
        UIStateManager.ChangeState("ROOKIE_CAMPAIGN");
        Debug.Log("[Campaign Selector] Play Extra Campaign02");
    }

    public void ReturnToModeSelection()
    {
        _lastSelectedRace = 0;
        UIStateManager.ChangeState("MODE_SELECTION");
    }

    private void ResetSelections()
    {
        foreach (var campaign in CampaignsList)
        {
            campaign.OnDeselect();
        }
    }

    /// <summary>
    /// Left or right moves the index by one, and UpdateUIPosition gets the unclamped value before
    /// clamping. At index 3, pressing right gives 4, which clamps back to 3, so the selection is
    /// not redone. Submit presses the item at the clamped index.
    /// </summary>
    private void Update()
    {
        MenuInputActions menuActions = InputHandler.Instance.FocusedMenuInputActions;
        if (menuActions == null)
            return;

        var selectedIndex = _lastSelectedRace;
        if (menuActions.LeftRepeatable.WasPressed)
        {
            selectedIndex--;
            UpdateUIPosition(selectedIndex);
        }
        else if (menuActions.RightRepeatable.WasPressed)
        {
            selectedIndex++;
            UpdateUIPosition(selectedIndex);
        }

        selectedIndex = Mathf.Clamp(selectedIndex, 0, CampaignsList.Count - 1);
        if (selectedIndex != _lastSelectedRace)
        {
            ResetSelections();
            CampaignsList[selectedIndex].OnSelect();
        }
        _lastSelectedRace = selectedIndex;

        if (menuActions.SubmitWasPressed)
        {
            CampaignsList[selectedIndex].OnPress();
        }
    }

    /// <summary>
    /// Indices 0 and 1 tween the panel to (0, 172) and any other index to (-1080, 172), over 0.2 s;
    /// -1 and 4 from unclamped input land in these groups too.
    /// </summary>
    private void UpdateUIPosition(int index)
    {
        var rectTransform = gameObject.GetComponent<RectTransform>();
        if (index <= 1)
        {
            DOTween.To(() => rectTransform.anchoredPosition, value => rectTransform.anchoredPosition = value, new Vector2(0f, 172f), 0.2f);
            return;
        }

        Debug.Log(index);
        DOTween.To(() => rectTransform.anchoredPosition, value => rectTransform.anchoredPosition = value, new Vector2(-1080f, 172f), 0.2f);
    }
}
