using AlreNor.Libs.JSON;
using AlreNor.Services.ExternalServices.IAP;
using UnityEngine;
using UnityEngine.UI;

public class InAppPurchasePriceTextSetter : MonoBehaviour {

	public string inAppBundle;

	void Awake(){
		// This placeholder stays visible whenever no bundle is set or no localized price exists.
		SetText("$...");
		if (string.IsNullOrEmpty (inAppBundle))
			return;

		JSONObject localizedInfos = IAPManager.Instance.GetLocalizedInfos (inAppBundle);
		if (null == localizedInfos || !localizedInfos.Has("localizedPriceString"))
			return;

		string localizedPriceString = localizedInfos["localizedPriceString"].AsString;

		if (localizedPriceString == null)
			return;

		SetText (localizedPriceString);
	}

	/// <summary>
	/// A Text component is preferred; TextMeshProUGUI is used only when there is no Text.
	/// </summary>
	public void SetText(string str){
		var text = GetComponent<Text>();
		if (text != null) {
			text.text = str;
		} else {
			var guiText = GetComponent<TMPro.TextMeshProUGUI>();
			if (guiText != null) {
				guiText.text = str;
			}
		}
	}
}
