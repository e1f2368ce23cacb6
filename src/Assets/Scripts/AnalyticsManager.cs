using System.Collections.Generic;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.MetaGame.Shop;
using UnityEngine;

public class AnalyticsManager : MonoBehaviour
{
    public void SendUnlock(ShopProduct product)
    {
        Send("SKIN_UNLOCKED", "skin", product.ProductId);
    }

    public void SendSelect(ShopProduct product)
    {
        Send("SKIN_SELECTED", "skin", product.ProductId);
    }

    public void SendShowRewardedPopup(Skin skin)
    {
        Send("REWARDED_POPUP_SHOWN", "skin", skin.product.ProductId);
    }

    public void SendShowNoAdsPopup()
    {
        Send("NO_ADS_POPUP_SHOWN");
    }

    public void SendReachability()
    {
        Send("REACHABILITY", "reachability", Application.internetReachability.ToString());
    }

    public void ShowRatePopup()
    {
        Send("RATE_POPUP_SHOWN");
    }

    public void BuyNoAds()
    {
        Send("NO_ADS_BOUGHT");
    }

    public void SendAdsTimeClick()
    {
        Send("ADS_TIME_CLICKED");
    }

    void Send(string name, string key = null, object value = null)
    {
        AnalyticsCenter.SendEvent(name, key == null ? null : new Dictionary<string, object> { { key, value } });
    }
}
