using AlreNor.Services.DevTools.EventListener;
using UnityEngine;
using UnityEngine.Events;

namespace AlreNor.Services.ExternalServices.Ads
{
    public class RewardedLoaderBehaviour : MonoBehaviour
    {
        public UnityEvent RewardedReady;
        public UnityEvent RewardedNotReady;
        
        void Awake()
        {
            EventListenerCenter.Default.SubscribeUntilDestroy(AdsCenter.Notif_Rewarded_Loaded, this.gameObject, 
                result=>
                {
                    RewardedReady.Invoke();
                });
            
            // Once a rewarded ad starts, listeners switch to not ready until the next load.
            EventListenerCenter.Default.SubscribeUntilDestroy(AdsCenter.Notif_Rewarded_Started, this.gameObject, 
                result=>
                {
                    RewardedNotReady.Invoke();
                });

            // Events only report changes, so the current state is pushed once here.
            if (AdsCenter.Instance.IsRewardedReady)
                RewardedReady.Invoke();
            else
                RewardedNotReady.Invoke();
        }
    }
}
