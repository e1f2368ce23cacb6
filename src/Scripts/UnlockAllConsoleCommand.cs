using MobileConsole;
using System.Collections.Generic;

[ExecutableCommand(name = "Data/Unlock All")]
public class UnlockAllConsoleCommand : Command{
	public override void InitDefaultVariableValue(){
	}
	public override void OnVariableValueLoaded(){
	}
	public override void OnValueChanged(string varName){
	}
	public override void Execute(){
		ShopManager shopManager = GameManager.Instance.shopManager;
		List<Skin> skins = shopManager.skins;
		foreach ( Skin skin in skins ) {
			// Owned skins are skipped so their quantity does not grow.
			if ( skin.product.IsOwned ) { continue; }
			// The name is copied into a local so each async callback logs its own skin.
			string name = skin.product.Name;
			skin.product.AddQuantity( 1, false ).Then( delegate( int i ) {
				GameManager.Instance.shopManager.UpdateShopUI();
				Log.Debug( "Unlocked skin: " + name );
			} );
		}
	}
}
