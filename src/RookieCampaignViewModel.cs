/*
 * While the rookie campaign screen is enabled, the globe shows the rookie mesh, and the drivers
 * license key is shown once 24 rookie races are completed. The check runs on enable and again two
 * seconds later. On disable, the default mesh returns after half a second unless a rookie campaign
 * state is still active.
 */
using System.Collections;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using Branevia.Util;
using Branevia.HorizonChase.Input.Model;
using UnityEngine;
using Branevia.HorizonChase.Input;

public class RookieCampaignViewModel : Branevia.UI.MVVM.ViewModel
{
    public Mesh GlobeDefaultMesh;
    public Mesh GlobeRookieMesh;

    void OnEnable()
    {
        SwitchLog.Log("Rookie Campaign View Model Enabled");

        GlobeReference.GlobeRenderer.mesh = GlobeRookieMesh;

        EventProxy.StartCoroutine(ForceEnableOnDriverLincense());
    }

    private void UpdateDriversLicenseButtonStatus()
    {
        SwitchLog.Log("[Start] Update Drivers License Button");

        var admin = (ExtraCampaign.RookieModeCampaign.Data as RookieExtraCampaignData);
        var completedRacesInSeries = admin.GetCompletedRacesNumber();
        // The license key turns on at 24 or more completed races: 23 keeps it off and 24 turns it
        // on.
        var i = completedRacesInSeries >= 24;
        
        SwitchLog.Log("Completed races in Rookie series = " + completedRacesInSeries);
            
        ScreenMappedActionsManager.ToggleCommand("drivers_license_button", i);

        SwitchLog.Log("[End] Update Drivers License Button");
    }
    

    void OnDisable()
    {
        SwitchLog.Log("Rookie Campaign View Model Disabled");

        EventProxy.StartCoroutine(WaitAnimation);
    }

    public void ShowPrize()
    {
        UIStateManager.ChangeState("ROOKIE_DRIVERS_LICENSE");
    }

    private IEnumerator WaitAnimation()
    {
        yield return new WaitForSeconds(0.5f);

        // Moving between the rookie campaign and its cup keeps the rookie globe; any other state
        // restores the default mesh.
        if (!UIStateManager.IsStateActive("ROOKIE_CAMPAIGN") && 
            !UIStateManager.IsStateActive("ROOKIE_CAMPAIGN_CUP"))
        {
            GlobeReference.GlobeRenderer.mesh = GlobeDefaultMesh;
        }
    }

    IEnumerator ForceEnableOnDriverLincense()
    {
        UpdateDriversLicenseButtonStatus();
            
        // The second check, two seconds later, picks up a completed-race count that changed after
        // the first one.
        yield return new WaitForSeconds(2f);
            
        UpdateDriversLicenseButtonStatus();
    }
}
