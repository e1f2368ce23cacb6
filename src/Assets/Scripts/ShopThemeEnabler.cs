using AlreNor.Services.DevTools;
using AlreNor.Services.MetaGame.Shop;
using UnityEngine;

/// <summary>
/// Sets up the shop screen each time it is enabled and releases skin assets when it is disabled.
/// </summary>
public class ShopThemeEnabler : MonoBehaviour {

    private bool firstScroll = true;

    private void OnEnable() {
        //Adding a delay is needed because I access to GameManager so it isn't initialized if scene is opened from the editor
        Sequence.Create().AddFrameDelay(1).AddAction(() => GameManager.Instance.colorChanger.SetLevelColor(0, false)).Run();

        GameManager.Instance.uiManager.shopScrollViewBlockerButton.SetActive(false);

        var shop = GameManager.Instance.shopManager;
        if(shop == null) return; //<- Happens during editor tests

        // A holder with at most one child counts as an unfilled shop, so it is initialised and
        // filled instead of refreshed.
        if(shop.playerCellHolder[SkinType.Levels].childCount <= 1) {
            shop.Init(shop.FillShop);
        }
        else {
            if(shop.selected != null) {
                shop.UpdateShopUI();
                shop.Preview(shop.selected);

                //If comes from ingame, jump back on shop without animating
                if(shop.JumpOnPage >= 0) {
                    shop.JumpOnPage = -1;
                }
                else {
                    var page = shop.selected.GetPageIndex();
                    // Only the first enable scrolls with animation to the selected skin's page.
                    // Later enables reset to page 0.
                    if(firstScroll) {
                        firstScroll = false;
                        Sequence.Create()
                            .AddDelay(0.5f) //Wait for animator start!
                            .AddAction(() => shop.shopScrollView.ChangePage(page))
                            .Run();
                    } else {
                        shop.shopScrollView.CurrentPage = 0;
                    }
                }
            } else {
                shop.Init(shop.FillShop); 
            }
        }
    }

    private void OnDisable() {
        GameManager.Instance.colorChanger.SetLevelColor(GameManager.Instance.colorChanger.selectedSkin, false);
        FreeAllSkins();
    }

    public static void FreeAllSkins() {
        var skins = GameManager.Instance.shopManager.skins;
        var sel = GameManager.Instance.shopManager.selected;
        foreach(var s in skins) {
            // The selected skin keeps its controllers loaded.
            if(s == sel) continue;

            s.LoadAnimationController(false, false);
            s.LoadFinishAnimationController(false, false);
        }
        // Unloading waits one frame so it runs after the controller calls above have taken effect.
        Sequence.Create()
            .AddFrameDelay(1)
            .AddAction(() => {
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
            }).Run();
    }


}
