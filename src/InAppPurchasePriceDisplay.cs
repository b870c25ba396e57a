/*
 * Polls each frame until the purchase client connects, then writes the symbol and two-decimal
 * price once and disables itself.
 */
using UnityEngine;

public class InAppPurchasePriceDisplay : MonoBehaviour {

	public tk2dTextMesh displayText;

	public string Product = string.Empty;

	void Update() {
		if (UM_InAppPurchaseManager.Client.IsConnected) {
			displayText.text = string.Format ("{0}{1:0.00}", PreciseLocale.GetCurrencySymbol (), UM_InAppPurchaseManager.GetProductById (Product).ActualPriceValue);
			this.enabled = false;
		}
	}

}
