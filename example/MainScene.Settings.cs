// The main scene's settings screen: a popup opened from the main menu with the tutorial button, the
// two credit pages and the data-usage button, which reopens the tracking-consent popup.
using UnityEngine;
using static SceneBuilder;

public static partial class MainScene
{
	static void BuildSettings(MenuManager menu)
	{
		var settings = Make<PopUpPanel>("SettingsPopup", menu.transform);
		var panel = Get<GameObject>(settings, "DisplayPanel").transform;
		Button("SettingsButton", Get<GameObject>(menu, "MainMenu").transform, settings, "OpenPanelPressed");
		Button("SettingsCloseButton", panel, settings, "ClosePanelPressed").gameObject.AddComponent<BackButtonHandler>();
		Button("SettingsTutorialButton", panel, menu, "DisplayTutorial");

		var credits = Make<CreditsDisplay>("CreditsButton", panel);
		Button(credits.gameObject, credits, "ToggleDisplay");
		credits.display1.AddComponent<tk2dTextMesh>().text = "Credits page 1";
		credits.display2.AddComponent<tk2dTextMesh>().text = "Credits page 2";

		var dataUsage = Make<DataUsageLabel>("DataUsageButton", panel);
		// The consent popup leaves the splash screen, which hides once the menus show.
		var consent = Get<PopUpPanel>(Get<SplashScreen>(menu, "SplashScreen"), "_consentPopup");
		consent.transform.SetParent(menu.transform, false);
		Button(dataUsage.gameObject, consent, "OpenPanelPressed");
	}
}
