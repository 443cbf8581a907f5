/*
 * Plays a rewarded ad only when one is loaded. On success, bonus 0 adds one crystal and bonus 1
 * calls SucessUpg2(false); both then finish the purchase, and any other value does nothing.
 */
using UnityEngine;
using GoogleMobileAds.Api;
using Dordevel;

public class UnityAdsReward : MonoBehaviour{
    private int bonus;
    public GameController gamecontroller;
    public UpgradeShopPopup upgShopPopup;
    public void ShowRewardedAd(int n)
    {


        if (DordevelLocator.getPlugin().IsRewardedVideoLoaded)
        {
            // Stored in a field that the ad callback reads later.
            bonus = n;
            DordevelLocator.getPlugin().ShowRewardedVideoAd((result) =>
            {
                if (result)
                {
                Debug.Log("The ad was successfully shown.");
                if (bonus == 0)
                {
                    gamecontroller.SetCrystallAmount(1);
                    gamecontroller.shopBuy.Play();
                    gamecontroller.FinishSucessPurchasing();
                }
                if (bonus == 1)
                {
                    upgShopPopup.SucessUpg2(false);
                    gamecontroller.FinishSucessPurchasing();
                }
                }
            });
        }
    }
}
