using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AlreNor.Services.DevTools;

public class SplashManager : MonoBehaviour {

    public float minDelay = 1;
    public float maxDelay = 5;

    public GameObject mainMenu;

    /// <summary>
    /// Managers are initialised on both success and failure, so the splash can always proceed.
    /// </summary>
    IEnumerator Start() {
        yield return Resources.UnloadUnusedAssets();
        // The wait is counted from here, after the asset unload, not from the first Update.
        delay = 0;

        AlreNor.SDK.InitServices().Then(ok => {
            GameManager.Instance.shopManager.Init();
            GameManager.Instance.achievementManager.Init();
        }).Catch(err => {
            GameManager.Instance.shopManager.Init();
            GameManager.Instance.achievementManager.Init();
        });
    }

    bool shopReady = false;
    bool achievementsReady = false;
    float delay = 0;

    bool leaving = false;

    void Update() {
        delay += Time.deltaTime;
        // Stays at least minDelay seconds and leaves at maxDelay even if nothing is ready. With
        // the defaults, that is between 1 and 5 seconds.
        if(delay < minDelay) return;

        if(delay >= maxDelay) {
            leaveSplash();
            return;
        }

        if(!shopReady && GameManager.Instance.shopManager.IsReady()) {
            shopReady = true;
        }

        if(!achievementsReady && GameManager.Instance.achievementManager.isReady()) {
            achievementsReady = true;
        }

        if(shopReady && achievementsReady) {
            // On the maxDelay path this is skipped, so the shop is left unfilled.
            GameManager.Instance.shopManager.FillShop();
            leaveSplash();
        }
    }

    void leaveSplash() {
        // Update keeps calling this while patching runs, so the guard keeps the sequence to one
        // run.
        if(leaving) return;
        leaving = true;
        
        System.Action a = () => {
            GameManager.Instance.FreeMemory(() => {
                GameManager.Instance.analyticsManager.SendReachability();
                GameManager.Instance.modeManager.Init();
                mainMenu.SetActive(true);
                Destroy(gameObject);
            });
        };
        
        // The main menu opens whether patching succeeds or fails.
        GameManager.Instance.patcher.StartPatching().Then(b => {
            a();
        }).Catch(err => {
            a();
        });  
    }

}
