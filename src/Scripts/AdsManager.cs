using UnityEngine;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools;
using AlreNor.Services.ExternalServices.IAP;
using AlreNor.Libs.JSON;
using RSG;
using UnityEngine.Purchasing.Security;
using AlreNor.Services.ExternalServices.Analytics;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using AlreNor.Services.MetaGame.Rating;
using System;
using AlreNor.Services.DevTools.EventListener;
using System.Collections.Generic;

/// <summary>
/// Shows end-game, interstitial and rewarded ads and sells the no-ads product. tmpPromise holds the
/// ad promise that is still pending, so the Ads Time button can settle it early.
/// </summary>
public class AdsManager : MonoBehaviour
{
	public int minDelayBetweenInterstials = 10;
	public int maxDelayBetweenInterstials = 30;
	public int nbGamesBetweenInterstitials = 3;
	public bool adOnFirstGame = false;
	public static string noAdsKey = "DidBuyNoAds";
	public static string noAdsBundle = "com.tortaro.grap1.no.ads";
	
	public GameObject[] noAdsButtons;

	public bool hasNoAds{ get; private set;}

	[Header( "GDPR" )]
	public GDPRPopup gdprPopup;
	[Header( "Display according to games played" )]
	public DisplayType[] displays;
	private static string numberOfGamesFinishedKey = "nubmerOfGamesFinishedKey";
	[Header( "Ads Time")]
	public GameObject AdsTimePopup;
	private Promise<bool> tmpPromise;
	public static string noAdsPrice = "$2.99";
	[Header("Rate Popup")]
	public string rateTitle = "Like Stickman Hook?";
	public string rateMessage = "Please take a second to rate the app on the store!";
	public int nbOfGamesToShowRate = 10;

	public float AdsTimePopupDelay = 0.5f;

	void Start()
	{
		AdsCenter.Init (minDelayBetweenInterstials, maxDelayBetweenInterstials, nbGamesBetweenInterstitials, adOnFirstGame, String.Empty, String.Empty);
		if ( gdprPopup != null ) AdsCenter.SetCustomGDPR( gdprPopup, GameManager.Instance.uiManager.endGameCanvas.transform.parent );
		AdsCenter.Instance.ShowGDPRPopUp( false );
		hasNoAds = DataCache.GetValue(noAdsKey, false).AsBool;
		RatingPopUp.Init ( 0 );
		if (!hasNoAds) {
			InitInAp();
			EventListenerCenter.Default.SubscribeUntilDestroy<Product>(IAPManager.ProductPurchasedNotification, this.gameObject, (product) =>
			{
				if (product.definition.id == noAdsBundle)
				{
					ActivateNoAds();
				}
			});
		}
		else
		{
			ActivateNoAds();
		}
	}

	private IPromise<ConfigurationBuilder> InitInAp(){
		List<IAPProduct> products = new List<IAPProduct>();
		products.Add( new IAPProduct( noAdsBundle, ProductType.NonConsumable ) );
		return IAPManager.Init( products );
	}
		
	public IPromise<bool> ShowEndGameDisplay(){
		
		// Time.realtimeSinceStartup is time since launch, so with the default 10 no end-game ad is
		// shown in the first 10 seconds. In that case the game counter is not advanced either.
		if ( hasNoAds || Time.realtimeSinceStartup < minDelayBetweenInterstials) {
			return Promise<bool>.Resolved( false );
		}

		// The count is read before it is incremented, so the first finished game uses displays[0].
		// The counter advances for every branch below, including NoAds.
		JSONNode nn = DataCache.GetValue( numberOfGamesFinishedKey, 0 );
		DisplayType displayType = GetDisplayType( nn.AsInt );
		DataCache.CacheValue( numberOfGamesFinishedKey, nn.AsInt + 1);

		Promise<bool> prm = new Promise<bool>();

		System.Action ad = () => {
			tmpPromise = prm;
			ShowAdsTime(tmpPromise);
			AdsCenter.Instance.DisplayEndGameInterstitial().Then((bool shown)=>{
				// The Ads Time button may already have resolved prm with false. The Pending check
				// keeps it from being settled twice.
				if (prm.CurState == PromiseState.Pending) {
					prm.Resolve(shown);
				}
				tmpPromise = null;
				AdsTimePopup.SetActive(false);

				if(shown){
					IncrementAdsCount();
				}
			}).Catch((Exception err)=>{
				if (prm.CurState == PromiseState.Pending) {
					prm.Resolve(false);
				}
				tmpPromise = null;
				AdsTimePopup.SetActive(false);
			});
		};

		switch (displayType) {
		case DisplayType.NoAds:
			// prm is dropped here and never settled.
			return Promise<bool>.Resolved( false );
		case DisplayType.PopupRate:
			// force skips the level gate in ShowRatePopup.
			ShowRatePopup((bool shown)=>{
				if(prm.CurState == PromiseState.Pending){
					prm.Resolve(shown);
				}
			}, true);
			break;
		case DisplayType.PopupNoAds:
			ad ();
			break;
		case DisplayType.Interstitial:
		case DisplayType.Video:
		default:
			ad ();
			break;
		}
		return prm;
	}

	public IPromise<bool> ShowInterstitial(){
		// Unlike the end-game path, this also requires the interstitial to be loaded, and returns
		// false at once otherwise.
		if (hasNoAds || !AdsCenter.IsInitialized || !AdsCenter.Instance.IsInterstitialReady || Time.realtimeSinceStartup < minDelayBetweenInterstials){
			return Promise<bool>.Resolved(false);
		}
		Promise<bool> prm = new Promise<bool>();
		tmpPromise = prm;
		ShowAdsTime(tmpPromise);
		AdsCenter.Instance.DisplayInterstitial().Then((bool shown)=>{
			if (shown){
				AnalyticsCenter.PrintAds(AdsCenter.ADS_TYPE.Interstitial, "Death", null, 
					AnalyticsCenter.PROVIDERS.UNITY | AnalyticsCenter.PROVIDERS.FACEBOOK | 
					AnalyticsCenter.PROVIDERS.WEB_GL | AnalyticsCenter.PROVIDERS.ANSWERS |
					AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);
				IncrementAdsCount();
			}
			if (prm.CurState == PromiseState.Pending) {
				prm.Resolve(shown);
			}
			tmpPromise = null;
			AdsTimePopup.SetActive(false);
		}).Catch((Exception err)=>{
			if (prm.CurState == PromiseState.Pending) {
				prm.Resolve(false);
			}
			tmpPromise = null;
			AdsTimePopup.SetActive(false);
		});
		return prm;
	}

	private void IncrementAdsCount(){
		string adsShownCountKey = "AdsShownCountKey";
		JSONNode node = DataCache.GetValue( adsShownCountKey, 0 );
		node = node.AsInt + 1;
		DataCache.CacheValue( adsShownCountKey, node );
		// Uses equality, so the event fires once, when the stored count reaches exactly 40.
		if (node == 40) { AnalyticsCenter.SendEvent("PROFITABLE_USER"); }
	}

	public void ShowRatePopup(Action<bool> a = null, bool force = false) {
		int currentLevel = GameManager.Instance.modeManager.unlockModes[LevelsManager.GameMode.Normal].GetCurrentLevel(false);
		if (!force) {
			// With nbOfGamesToShowRate 10, the popup shows at levels 20, 30, 40 and so on, but not
			// at 10.
			if (currentLevel <= nbOfGamesToShowRate || currentLevel % nbOfGamesToShowRate != 0) {
				return;
			}
		}

		RatingPopUp.ShowRatePopUp(rateTitle, rateMessage).Then((state) => {
			GameManager.Instance.analyticsManager.ShowRatePopup();
			// The callback runs 1.5 seconds after the popup resolves, not right away.
			Sequence.Create()
					.AddDelay(1.5f)
					.AddAction(() => {
						if(a != null) a(true);
					})
					.Run()
			;
		}).Catch(err => {
			if(a != null) a(false);
		});
	}

	/// <summary>
	/// Starts the rewarded.
	/// Resolves true if the rewarded ad was watched.
	/// </summary>
	public IPromise<bool> StartRewarded(string location){
		GameManager.Instance.uiManager.LoadingInAppCanvas.SetActive(true);
		GameManager.Instance.uiManager.shopScrollViewBlockerButton.SetActive(true);
		Promise<bool> prm = new Promise<bool>();
		tmpPromise = prm;
		ShowAdsTime(tmpPromise);
		AdsCenter.Instance.DisplayRewarded().Then((ActionToken b )=>{
			GameManager.Instance.uiManager.LoadingInAppCanvas.SetActive(false);
			GameManager.Instance.uiManager.shopScrollViewBlockerButton.SetActive(false);
			if (prm.CurState == PromiseState.Pending) {
				// A null token means the reward was not earned, so the promise resolves false.
				prm.Resolve((b != null));
			}
			tmpPromise = null;
			AdsTimePopup.SetActive(false);
			if (b != null) {
				AnalyticsCenter.PrintAds(AdsCenter.ADS_TYPE.Rewarded, location, null, 
					AnalyticsCenter.PROVIDERS.UNITY | AnalyticsCenter.PROVIDERS.FACEBOOK | 
						AnalyticsCenter.PROVIDERS.WEB_GL | AnalyticsCenter.PROVIDERS.ANSWERS |
						AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);
			}
		}).Catch((Exception err)=>{
			GameManager.Instance.uiManager.LoadingInAppCanvas.SetActive(false);
			GameManager.Instance.uiManager.shopScrollViewBlockerButton.SetActive(false);
			if (prm.CurState == PromiseState.Pending) {
				// Unlike the interstitial paths, errors here are passed on as a rejection.
				prm.Reject( err );
			}
			tmpPromise = null;
			AdsTimePopup.SetActive(false);
		});
		return prm;
	}

	public void RestorePurchasesNoPromise(){
		RestorePurchases();
	}

	public IPromise<bool> RestorePurchases(){
		return IAPManager.Instance.RestorePurchases();
	}

	/// <summary>
	/// Buy no ads product.
	/// 
	/// Promise is false if product aleady purchased.
	/// </summary>
	public IPromise<bool> buyNoAds(){
			if ( hasNoAds ) { return Promise<bool>.Resolved( false ); }
			Promise<bool> prm = new Promise<bool>();
			GameManager.Instance.uiManager.LoadingInAppCanvas.SetActive(true);
			GameManager.Instance.uiManager.shopScrollViewBlockerButton.SetActive(true);
			System.Action action = () => {
				IAPManager.Instance.BuyProductID( noAdsBundle ).Then( ( PurchaseProcessingResult result ) => {
					GameManager.Instance.uiManager.LoadingInAppCanvas.SetActive(false);
					GameManager.Instance.uiManager.shopScrollViewBlockerButton.SetActive(false);
					if ( result == PurchaseProcessingResult.Complete ) {
						ShowPremiumSkins();
						ActivateNoAds();
						prm.Resolve( true );
						GameManager.Instance.analyticsManager.BuyNoAds();
					}
				} ).Catch( ( Exception e ) => {
					GameManager.Instance.uiManager.LoadingInAppCanvas.SetActive(false);
					GameManager.Instance.uiManager.shopScrollViewBlockerButton.SetActive(false);
					prm.Reject( e );
				} );
			};
			
			// Start skips IAP setup when no-ads is already cached, and setup may not have finished
			// yet. In either case it is initialized here before buying.
			if ( IAPManager.Instance == null || !IAPManager.Instance.IsInitialized() ) {
				InitInAp()
					.Then( ( ConfigurationBuilder c ) => {
						action();
					} )
					.Catch( ( Exception e ) => {
					GameManager.Instance.uiManager.LoadingInAppCanvas.SetActive(false);
					GameManager.Instance.uiManager.shopScrollViewBlockerButton.SetActive(false);
					prm.Reject( e );
				} );
			} else {
				action();
			}
			
			return prm;
	}

	public void buyNoAdsNoPromise(){
		// The Button components are gathered first because a successful purchase destroys
		// noAdsButtons. They are re-enabled only when nothing was bought.
		var buttons = new List<UnityEngine.UI.Button>();
		foreach (var button in noAdsButtons)
		{
			if (button == null || button.IsDestroyed())
				continue;
			var b = button.GetComponent<Button>();
			if (b == null)
				continue;
			buttons.Add(b);
		}
		
		foreach (var button in buttons)
			button.interactable = false;
		
		buyNoAds().Then((bought)=>{
			if (!bought)
			{
				foreach (var button in buttons)
					button.interactable = true;
			}
		}).Catch(err=>{
			foreach (var button in buttons)
				button.interactable = true;
		});
	}

	/// <summary>
	/// The flag is cached before any UI work so that it persists. This can run from both the
	/// purchase notification and buyNoAds, so destroyed buttons are skipped.
	/// </summary>
	private void ActivateNoAds(){
		DataCache.CacheValue( noAdsKey, true );
		hasNoAds = true;
		foreach (var b in noAdsButtons)
		{
			if (b != null && !b.IsDestroyed())
				Destroy(b);
		}

		// The end-game buttons are swapped only while that canvas is visible.
		if (GameManager.Instance.uiManager.endGameCanvas.activeInHierarchy)
		{
			GameManager.Instance.uiManager.crossPromoObj.SetActive(false);
			GameManager.Instance.uiManager.middlePlayButton.SetActive(true);
			GameManager.Instance.uiManager.rightPlayButton.SetActive(false);
			GameManager.Instance.uiManager.shopButton.SetActive(false);
			GameManager.Instance.uiManager.shopButtonNoCrossPromo.SetActive(true);
		}
		GameManager.Instance.achievementManager.SendPremiumAchievement();
	}

	private void ShowPremiumSkins(){
		ShopManager shop = GameManager.Instance.shopManager;
		int page = (int)SkinType.Premium;
		shop.JumpOnPage = page;
		GameManager.Instance.uiManager.GoToShop();
		// Waits 0.5 seconds after opening the shop before the scroll view changes page.
		Sequence.Create().AddDelay(0.5f).AddAction(()=>{
			shop.shopScrollView.ChangePage(page);
		}).Run();
	}

	private DisplayType GetDisplayType( int nbGames ){
		// Negative counts and counts past the end of displays both fall back to Interstitial.
		if ( nbGames < 0 || nbGames >= displays.Length ) return DisplayType.Interstitial;
		return displays[nbGames];
	}

	public void ShowGDPRPopup(){
		AdsCenter.Instance.ShowGDPRPopUp(true);
	}

	public void ShowAdsTime( Promise<bool> p ){
		if (p == null || p.CurState != PromiseState.Pending ) {
			return;
		}
		// Uses a real-time delay, so it ignores Time.timeScale. The popup appears only if the ad
		// is still pending after AdsTimePopupDelay, 0.5 seconds by default.
		Sequence.Create ().AddRealTimeDelay (AdsTimePopupDelay).AddAction (() => {
			if(p.CurState != PromiseState.Pending)
				return;
			AdsTimePopup.SetActive (true);
		}).Run ();
	}

	/// <summary>
	/// Lets the player stop waiting. The promise resolves false, and the ad's later result is
	/// ignored by the Pending guards.
	/// </summary>
	public void OnAdsTimeButtonClicked(){
		if ( tmpPromise == null || tmpPromise.CurState != PromiseState.Pending ) {
			tmpPromise = null;
			return;
		}
		GameManager.Instance.analyticsManager.SendAdsTimeClick();
		tmpPromise.Resolve(false);
		tmpPromise = null;
		AdsTimePopup.SetActive(false);
	}
}
