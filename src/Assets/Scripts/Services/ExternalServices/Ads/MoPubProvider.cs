using System;
using System.Collections;
using System.Collections.Generic;
using AlreNor.Services.DevTools.EventListener;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Tools;
using Sirenix.OdinInspector;
using RSG;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace AlreNor.Services.ExternalServices.Ads
{
    /// <summary>
    /// Each async operation keeps one promise. A call while it is pending gets the same promise,
    /// and SDK callbacks resolve it.
    /// </summary>
    public class MoPubProvider : MonoBehaviour, IAdsProvider
    {
        [SerializeField]private MoPubPlateformIds iPhone;

        [SerializeField]private MoPubPlateformIds iPad;

        [SerializeField]private MoPubPlateformIds androidPhone;

        [SerializeField]private MoPubPlateformIds androidTablet;
        
        private MoPubPlateformIds _choosenMoPubPlateform;
        
        private bool wasShowingBanner;

        private bool adUnitsInitialized;
        
        /// <summary>
        /// The first instance wins and survives scene loads; later copies destroy themselves in
        /// Awake.
        /// </summary>
        internal static MoPubProvider Instance;
        
        public bool IsInterstitialReady
        {
            get { return isInterstitialReady; }
        }

        public bool IsRewardedReady
        {
            get { return rewardedReady; }
        }

        public bool IsSDKInitialized()
        {
            // True only once the SDK is up and InitCoroutine has issued the plugin loads.
            return MoPubAndroid.IsSdkInitialized && adUnitsInitialized;
        }

        public void Init(string appleId, string androidId)
        {
            SelectPlateform();
            // With no active platform, the SDK is not initialized, and later loads reject with
            // InactivePlatformException.
            if(_choosenMoPubPlateform == null)
                return;
            
            // SDK init uses the first interstitial id as its ad unit.
            var config = new MoPubBase.SdkConfiguration
            {
                AdUnitId = _choosenMoPubPlateform.interstitialIds[0],
                NetworksToInit = new[]
                {
                    MoPubBase.RewardedNetwork.AppLovin, MoPubBase.RewardedNetwork.Unity,
                    MoPubBase.RewardedNetwork.Vungle, MoPubBase.RewardedNetwork.IronSource,
                    MoPubBase.RewardedNetwork.Facebook, MoPubBase.RewardedNetwork.Chartboost,
                    MoPubBase.RewardedNetwork.AdMob
                }
            };
            MoPubAndroid.InitializeSdk(config);
            StartCoroutine(InitCoroutine());
        }

        /// <summary>
        /// Polls every 0.2 s until the SDK reports init, then loads the plugins for all three ad
        /// kinds.
        /// </summary>
        private IEnumerator InitCoroutine()
        {
            while (!MoPubAndroid.IsSdkInitialized)
            {
                yield return new WaitForSeconds(0.2f);
            }
            MoPubAndroid.LoadRewardedVideoPluginsForAdUnits(_choosenMoPubPlateform.rewardedIds);
            MoPubAndroid.LoadInterstitialPluginsForAdUnits(_choosenMoPubPlateform.interstitialIds);
            MoPubAndroid.LoadBannerPluginsForAdUnits(_choosenMoPubPlateform.bannerIds);
            adUnitsInitialized = true;
        }
        
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (Instance != this)
            {
                Destroy(gameObject);
            }
        }

        private void SelectPlateform()
        {
            // Only the Android sets are read: tablets get androidTablet and everything else gets
            // androidPhone. An inactive set counts as none.
            _choosenMoPubPlateform = DeviceDetector.GetDeviceType() == DeviceDetector.DEVICE_TYPE.TABLET ? androidTablet : androidPhone;

            if(_choosenMoPubPlateform != null && _choosenMoPubPlateform.isActive == false)
                _choosenMoPubPlateform = null;
        }
 
        /// <summary>
        /// These events are static, so every += here needs its -= in OnDisable. A missed one keeps
        /// this object receiving callbacks after it is disabled.
        /// </summary>
        void OnEnable()
        {
            // Ads
            MoPubManager.OnAdLoadedEvent += onAdLoadedEvent;
            MoPubManager.OnAdFailedEvent += onAdFailedEvent;
            MoPubManager.OnAdClickedEvent += onAdClickedEvent;
            MoPubManager.OnAdExpandedEvent += onAdExpandedEvent;
            MoPubManager.OnAdCollapsedEvent += onAdCollapsedEvent;
            
            // Interstitials
            MoPubManager.OnInterstitialLoadedEvent += onInterstitialLoadedEvent;
            MoPubManager.OnInterstitialFailedEvent += onInterstitialFailedEvent;
            MoPubManager.OnInterstitialShownEvent += onInterstitialShownEvent;
            MoPubManager.OnInterstitialClickedEvent += onInterstitialClickedEvent;
            MoPubManager.OnInterstitialDismissedEvent += onInterstitialDismissedEvent;
            MoPubManager.OnInterstitialExpiredEvent += onInterstitialExpiredEvent;
            
            //rewarded videos
            MoPubManager.OnRewardedVideoLoadedEvent += onRewardedVideoLoadedEvent;
            MoPubManager.OnRewardedVideoFailedEvent += onRewardedVideoFailedEvent;
            MoPubManager.OnRewardedVideoExpiredEvent += onRewardedVideoExpiredEvent;
            MoPubManager.OnRewardedVideoShownEvent += onRewardedVideoShownEvent;
            MoPubManager.OnRewardedVideoClickedEvent += onRewardedVideoClickedEvent;
            MoPubManager.OnRewardedVideoFailedToPlayEvent += onRewardedVideoFailedToPlayEvent;
            MoPubManager.OnRewardedVideoReceivedRewardEvent += onRewardedVideoReceivedRewardEvent;
            MoPubManager.OnRewardedVideoClosedEvent += onRewardedVideoClosedEvent;
            MoPubManager.OnRewardedVideoLeavingApplicationEvent += onRewardedVideoLeavingApplicationEvent;
            
            // Consent
            MoPubManager.OnConsentDialogFailedEvent += GDPRConstentFailed;
            MoPubManager.OnConsentDialogLoadedEvent += GDPRConstentLoaded;
            MoPubManager.OnConsentDialogShownEvent += GDPRConstentShown;
            MoPubManager.OnConsentStatusChangedEvent += GDPRConstentStatusChanged;
        }
        
        void OnDisable()
        {
            // Ads
            MoPubManager.OnAdLoadedEvent -= onAdLoadedEvent;
            MoPubManager.OnAdFailedEvent -= onAdFailedEvent;
            MoPubManager.OnAdClickedEvent -= onAdClickedEvent;
            MoPubManager.OnAdExpandedEvent -= onAdExpandedEvent;
            MoPubManager.OnAdCollapsedEvent -= onAdCollapsedEvent;
            
            // Interstitials
            MoPubManager.OnInterstitialLoadedEvent -= onInterstitialLoadedEvent;
            MoPubManager.OnInterstitialFailedEvent -= onInterstitialFailedEvent;
            MoPubManager.OnInterstitialShownEvent -= onInterstitialShownEvent;
            MoPubManager.OnInterstitialClickedEvent -= onInterstitialClickedEvent;
            MoPubManager.OnInterstitialDismissedEvent -= onInterstitialDismissedEvent;
            MoPubManager.OnInterstitialExpiredEvent -= onInterstitialExpiredEvent;
            
            //rewarded videos
            MoPubManager.OnRewardedVideoLoadedEvent -= onRewardedVideoLoadedEvent;
            MoPubManager.OnRewardedVideoFailedEvent -= onRewardedVideoFailedEvent;
            MoPubManager.OnRewardedVideoExpiredEvent -= onRewardedVideoExpiredEvent;
            MoPubManager.OnRewardedVideoShownEvent -= onRewardedVideoShownEvent;
            MoPubManager.OnRewardedVideoClickedEvent -= onRewardedVideoClickedEvent;
            MoPubManager.OnRewardedVideoFailedToPlayEvent -= onRewardedVideoFailedToPlayEvent;
            MoPubManager.OnRewardedVideoReceivedRewardEvent -= onRewardedVideoReceivedRewardEvent;
            MoPubManager.OnRewardedVideoClosedEvent -= onRewardedVideoClosedEvent;
            MoPubManager.OnRewardedVideoLeavingApplicationEvent -= onRewardedVideoLeavingApplicationEvent;
            
            // Consent
            MoPubManager.OnConsentDialogFailedEvent -= GDPRConstentFailed;
            MoPubManager.OnConsentDialogLoadedEvent -= GDPRConstentLoaded;
            MoPubManager.OnConsentDialogShownEvent -= GDPRConstentShown;
            MoPubManager.OnConsentStatusChangedEvent -= GDPRConstentStatusChanged;
        }

        private Promise<bool> interPromise;

        /// <summary>
        /// Returns the pending promise instead of showing twice. It resolves true on dismiss, or
        /// false at once if the show call throws.
        /// </summary>
        public IPromise<bool> DisplayInterstitial()
        {
            if (interPromise != null && interPromise.CurState == PromiseState.Pending)
                return interPromise;

            interPromise = new Promise<bool>();
            // Banner state is saved so the dismiss or close handler brings the banner back only if
            // this display hid it.
            wasShowingBanner = showingBanner;
            if (wasShowingBanner)
                HideBanner();

            try
            {
                MoPubAndroid.ShowInterstitialAd(_choosenMoPubPlateform.interstitialIds[0]);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                interPromise.Resolve(false);
            }
            return interPromise;
        }

        private Promise<bool> _loadingInterstitialPromise;
        private bool isInterstitialReady;

        public IPromise<bool> LoadInterstitial()
        {
            if(_choosenMoPubPlateform == null || _choosenMoPubPlateform.isActive == false)
                return Promise<bool>.Rejected(new InactivePlatformException());
            // While a load is pending, or an ad is already ready, the existing promise is returned
            // and no new request is sent.
            if (_loadingInterstitialPromise != null)
                if (_loadingInterstitialPromise.CurState == PromiseState.Pending || IsInterstitialReady)
                    return _loadingInterstitialPromise;

            AdsEvents.InterstitialRequestAds();
            MoPubAndroid.RequestInterstitialAd(_choosenMoPubPlateform.interstitialIds[0], String.Empty, String.Empty);
            _loadingInterstitialPromise = new Promise<bool>();
            return _loadingInterstitialPromise;
        }

        private void onInterstitialLoadedEvent(string adUnitId)
        {
            Debug.Log("onInterstitialLoadedEvent: " + adUnitId);
            // Only a pending load promise is resolved; a settled one is left as it is.
            if (_loadingInterstitialPromise != null && _loadingInterstitialPromise.CurState == PromiseState.Pending)
                _loadingInterstitialPromise.Resolve(true);
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_Loaded, true);
            isInterstitialReady = true;
        }
        
        private void onInterstitialFailedEvent(string errorMsg, string s)
        {
            Debug.Log("onInterstitialFailedEvent: " + errorMsg);
            if (_loadingInterstitialPromise != null && _loadingInterstitialPromise.CurState == PromiseState.Pending)
                _loadingInterstitialPromise.Resolve(false);
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_LoadFailed, true);
            AdsEvents.InterstitialAdsRequestFailed(s);
            isInterstitialReady = false;
        }
        
        private void onInterstitialShownEvent(string adUnitId)
        {
            Debug.Log("onInterstitialShownEvent: " + adUnitId);
            // Cleared on show so the next LoadInterstitial sends a fresh request.
            isInterstitialReady = false;
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_Started, true);
        }

        private void onInterstitialClickedEvent(string adUnitId)
        {
            Debug.Log("onInterstitialClickedEvent: " + adUnitId);
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_Clicked, true);
        }
        
        private void onInterstitialDismissedEvent(string adUnitId)
        {
            Debug.Log("onInterstitialDismissedEvent: " + adUnitId);
            if (interPromise != null && interPromise.CurState == PromiseState.Pending)
                interPromise.Resolve(true);
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_Closed, true);
            isInterstitialReady = false;
            // Preloads the next interstitial right away.
            LoadInterstitial();
            
            if (wasShowingBanner == false) return;
            DisplayBanner();
            wasShowingBanner = false;
        }
        
        private void onInterstitialExpiredEvent(string adUnitId)
        {
            Debug.Log("onInterstitialExpiredEvent: " + adUnitId);
            if (_loadingInterstitialPromise != null && _loadingInterstitialPromise.CurState == PromiseState.Pending)
                _loadingInterstitialPromise.Resolve(false);
            isInterstitialReady = false;
        }
        
         private bool showingBanner;

        public void DisplayBanner()
        {
            // A second call while the banner is shown creates nothing.
            if (showingBanner) return;

            MoPubAndroid.CreateBanner(_choosenMoPubPlateform.bannerIds[0], _choosenMoPubPlateform.bannerPosition);
            showingBanner = true;
        }

        public void RefreshAds()
        {
            // HideBanner destroys the banner, so this recreates it.
            HideBanner();
            DisplayBanner();
        }

        public void HideBanner()
        {
            if (showingBanner == false) return;

            // Hidden and then destroyed, so DisplayBanner creates a new one.
            MoPubAndroid.ShowBanner(_choosenMoPubPlateform.bannerIds[0], false);
            MoPubAndroid.DestroyBanner(_choosenMoPubPlateform.bannerIds[0]);
            showingBanner = false;
        }
        
        private void onAdLoadedEvent(string s, float f)
        {
            Debug.Log("onAdLoadedEvent. height: " + f);
        }
        
        private void onAdFailedEvent(string errorMsg, string s)
        {
            Debug.Log("onAdFailedEvent: " + errorMsg);
        }

        private void onAdClickedEvent(string adUnitId)
        {
            Debug.Log("onAdClickedEvent: " + adUnitId);
        }
        
        private void onAdExpandedEvent(string adUnitId)
        {
            Debug.Log("onAdExpandedEvent: " + adUnitId);
        }
        
        private void onAdCollapsedEvent(string adUnitId)
        {
            Debug.Log("onAdCollapsedEvent: " + adUnitId);
        }
        
        
         private Promise<string> rewardedPromise;

        /// <summary>
        /// Resolves with a reward token, or with null when no reward was granted or the show
        /// failed.
        /// </summary>
        public IPromise<string> DisplayRewarded()
        {
            if (rewardedPromise != null && rewardedPromise.CurState == PromiseState.Pending)
                return rewardedPromise;

            rewardedPromise = new Promise<string>();
            wasShowingBanner = showingBanner;
            // Cleared so a token from an earlier video can't resolve this one.
            videoReward = null;
            if (wasShowingBanner)
                HideBanner();
            rewardedClicked = false;
            try
            {
                MoPubAndroid.ShowRewardedVideo(_choosenMoPubPlateform.rewardedIds[0]);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                rewardedPromise.Resolve(null);
            }
            return rewardedPromise;
        }
        
        private Promise<bool> _loadingRewardedPromise;
        private string videoReward;
        private bool rewardedReady;
        private bool rewardedClicked;

        public IPromise<bool> LoadRewarded()
        {
            if(_choosenMoPubPlateform == null || _choosenMoPubPlateform.isActive == false)
                return Promise<bool>.Rejected(new InactivePlatformException());
            // Same rule as LoadInterstitial: a pending load or a ready ad returns the existing
            // promise.
            if (_loadingRewardedPromise != null)
                if (_loadingRewardedPromise.CurState == PromiseState.Pending || IsRewardedReady)
                    return _loadingRewardedPromise;
            
            AdsEvents.RewardedRequestAds();
            MoPubAndroid.RequestRewardedVideo(_choosenMoPubPlateform.rewardedIds[0], null, null, null, 99999, 99999,
                null);
            _loadingRewardedPromise = new Promise<bool>();
            return _loadingRewardedPromise;
        }

        private void onRewardedVideoLoadedEvent(string adUnitId)
        {
            Debug.Log("onRewardedVideoLoadedEvent: " + adUnitId);

            if (_loadingRewardedPromise != null && _loadingRewardedPromise.CurState == PromiseState.Pending)
                _loadingRewardedPromise.Resolve(true);
            rewardedReady = true;
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Loaded, true);
        }
        
        private void onRewardedVideoFailedEvent(string errorMsg, string s)
        {
            Debug.Log("onRewardedVideoFailedEvent: " + errorMsg);

            if (_loadingRewardedPromise != null && _loadingRewardedPromise.CurState == PromiseState.Pending)
                _loadingRewardedPromise.Resolve(false);
            rewardedReady = false;
            AdsEvents.RewardedAdsRequestFailed(s);
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_LoadFailed, true);
        }
        
        private void onRewardedVideoExpiredEvent(string adUnitId)
        {
            if (_loadingRewardedPromise != null && _loadingRewardedPromise.CurState == PromiseState.Pending)
                _loadingRewardedPromise.Resolve(false);
            rewardedReady = false;
            Debug.Log("onRewardedVideoExpiredEvent: " + adUnitId);
        }
        
        private void onRewardedVideoShownEvent(string adUnitId)
        {
            Debug.Log("onRewardedVideoShownEvent: " + adUnitId);
            rewardedReady = false;
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Started, true);
        }
        
        private void onRewardedVideoClickedEvent(string adUnitId)
        {
            Debug.Log("onRewardedVideoClickedEvent: " + adUnitId);
            rewardedReady = false;
            // Marks the click so that leaving the app afterwards does not resolve the display with
            // null.
            rewardedClicked = true;
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Clicked, true);
        }
        
        private void onRewardedVideoFailedToPlayEvent(string errorMsg, string s)
        {
            Debug.Log("onRewardedVideoFailedToPlayEvent: " + errorMsg);

            if (rewardedPromise != null && rewardedPromise.CurState == PromiseState.Pending)
                rewardedPromise.Resolve(null);
            AnalyticsCenter.SendEvent("fail rewarded:"+errorMsg, null, AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Error, true);
            rewardedReady = false;
        }

        private void onRewardedVideoReceivedRewardEvent(string s, string s1, float arg3)
        {
            Debug.Log("onRewardedVideoReceivedRewardEvent: " + s + " -> " + s1 + " -> " + arg3);
            // A fresh token per reward. The display promise receives it only at close.
            videoReward = Guid.NewGuid().ToString();
            rewardedReady = false;
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Reward, true);
        }
        
        private void onRewardedVideoClosedEvent(string adUnitId)
        {
            Debug.Log("onRewardedVideoClosedEvent: " + adUnitId);
            EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Closed, true);
            // Resolves with videoReward, which stays null if no reward event came before close.
            if (rewardedPromise != null && rewardedPromise.CurState == PromiseState.Pending)
                rewardedPromise.Resolve(videoReward);
            rewardedReady = false;
            // Preloads the next rewarded video.
            LoadRewarded();
            
	        if (wasShowingBanner == false) return;
            DisplayBanner();
            wasShowingBanner = false;
        }

        private void onRewardedVideoLeavingApplicationEvent(string adUnitId)
        {
            Debug.Log("onRewardedVideoLeavingApplicationEvent: " + adUnitId);
            // Leaving the app without a click resolves the display with null. The later close then
            // finds the promise settled and doesn't change it.
            if (rewardedClicked == false)
                if (rewardedPromise != null && rewardedPromise.CurState == PromiseState.Pending)
                    rewardedPromise.Resolve(null);
        }
        
        public void SetGDPRConsent(GDPREvents.CONSENT_TYPE type)
        {
            // UNKNOWN and any other value leave consent untouched.
            switch (type)
            {
                case GDPREvents.CONSENT_TYPE.ACCEPTED:
                    MoPubAndroid.PartnerApi.GrantConsent();
                    break;

                case GDPREvents.CONSENT_TYPE.DENIED:
                    MoPubAndroid.PartnerApi.RevokeConsent();
                    break;

                default:
                    break;
            }
        }

        public GDPREvents.CONSENT_TYPE GetGDPRConsent()
        {
            return GetGDPRConsent(MoPubAndroid.CurrentConsentStatus);
        }

        private static GDPREvents.CONSENT_TYPE GetGDPRConsent(MoPubBase.Consent.Status status)
        {
            // Any status other than Consented or Denied maps to UNKNOWN.
            switch (status)
            {
                case MoPubBase.Consent.Status.Consented:
                    return GDPREvents.CONSENT_TYPE.ACCEPTED;

                case MoPubBase.Consent.Status.Denied:
                    return GDPREvents.CONSENT_TYPE.DENIED;

                default:
                    return GDPREvents.CONSENT_TYPE.UNKNOWN;
            }
        }
        
        private Promise<bool> _gdprPromise;

        public IPromise<bool> ShowGDPRPopUp(bool force = false)
        {
            // A pending request returns the same promise. The dialog is shown from
            // GDPRConstentLoaded once it has loaded.
            if (_gdprPromise != null && _gdprPromise.CurState == PromiseState.Pending)
                return _gdprPromise;
            
            _gdprPromise = new Promise<bool>();
            MoPubAndroid.LoadConsentDialog();
            return _gdprPromise;
        }

        private void GDPRConstentFailed(string error)
        {
            _gdprPromise.Reject(new Exception(error));
            // After a failure, ad loading is started again, as in the status-change handler.
            AdsCenter.Instance.LoadInterstitial();
            AdsCenter.Instance.LoadRewarded(false);
        }
        
        private void GDPRConstentLoaded()
        {
            MoPubAndroid.ShowConsentDialog();
        }
        
        void GDPRConstentStatusChanged(MoPubBase.Consent.Status oldStatus, MoPubBase.Consent.Status newStatus, bool canCollect)
        {
            // Status changes that arrive before the SDK and ad units are ready are ignored, and
            // any pending promise stays unresolved.
            if (IsSDKInitialized() == false)
                return;
            if (_gdprPromise != null && _gdprPromise.CurState == PromiseState.Pending)
                _gdprPromise.Resolve(newStatus == MoPubBase.Consent.Status.Consented);
            AdsCenter.Instance.LoadInterstitial();
            AdsCenter.Instance.LoadRewarded(false);
        }
        
        private void GDPRConstentShown()
        {
            
        }

        public bool CanShowPopUp()
        {
            var isGDPRApplied = MoPubAndroid.IsGdprApplicable;
            var shouldAskConsent = MoPubAndroid.ShouldShowConsentDialog;
            // An unknown (null) applicability counts as applicable: null plus a consent dialog to
            // show gives true.
            var showPopUp = ((isGDPRApplied == null || isGDPRApplied == true) && shouldAskConsent == true);

            return showPopUp;
        }
    }
}
