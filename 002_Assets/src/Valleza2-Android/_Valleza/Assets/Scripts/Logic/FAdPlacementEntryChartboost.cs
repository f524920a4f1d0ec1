/*
 * Entry that pushes a waiting page and shows a Chartboost interstitial, and counts as ready only
 * while one is cached for its placement.
 */
using UnityEngine;

public class FAdPlacementEntryChartboost : FAdPlacementEntry
{

    public override void Show()
    {
        FApp.HUD.PushPage(FApp.HUD.PageWaitingForAd);
        FChartboost.ShowInterstitial(mProviderPlacement);
    }

    public override bool IsReady()
    {
        return FChartboost.HasCachedInterstitial(mProviderPlacement);

    }
}
