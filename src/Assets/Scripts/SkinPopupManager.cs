using UnityEngine;
using UnityEngine.UI;
using AlreNor.Services.DevTools;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Services.MetaGame.Shop;
using Sirenix.OdinInspector;

public class SkinPopupManager : Singleton<SkinPopupManager> {

    public Animator animator;
    public Image img;

    List<Skin> list = null;

    /// <summary>
    /// The list is used as a queue. The first item is the one on screen, and it is removed by Hide.
    /// </summary>
    public void ShowUnlocks(List<Skin> l) {
        if(l == null || l.Count == 0) return;
        list = l;
        ShowUnlock(l.First());
    }

    public void ShowUnlock(Skin s) {
        // Nothing is shown while the in-game canvas is active.
        if(GameManager.Instance.uiManager.inGameCanvas.activeInHierarchy) return; //It only turns on when you die
        s.GetImage().Then((sprite) => {
            img.sprite = sprite;
        });
        animator.SetTrigger("Show");
    }

    public void Hide() {
        if(list == null || list.Count <= 0) return;
        animator.SetTrigger("Hide");
        list.RemoveAt(0);
    }

    public void GoToShop() {
        if(list == null || list.Count == 0) return;
        var skin = list[0];
        Hide();

        // The shop opens only when the dismissed skin was the last one queued.
        if(list.Count > 0) return;


        var shop = GameManager.Instance.shopManager;
        var page = skin.GetPageIndex();

        // ShopThemeEnabler clears this and skips its own scroll, so only the delayed ChangePage
        // below runs.
        shop.JumpOnPage = page; //The shop logic will not play the scroll animation
        GameManager.Instance.uiManager.GoToShop();
        GameManager.Instance.shopManager.SelectSkin(skin);
        Sequence.Create().AddDelay(0.5f).AddAction(()=> shop.shopScrollView.ChangePage(page)).Run();

    }

    public void KeepShowing() {
        if(list == null || list.Count == 0) return;
        ShowUnlock(list.First());
    }

}
