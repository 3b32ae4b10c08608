// The Main Menu scene (what Unity would load from its asset): the menu, song select, settings, news,
// popups, menu music and the background.
using System.Linq;
using Rewired.UI.ControlMapper;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Builds the Main Menu scene: the background, then the menu and each screen it opens, handing
	/// their references to the menu. The submenus are created active so they can be wired up, then
	/// hidden at the end.
	/// </summary>
	static void MainMenuScene()
	{
		Make("Fade", typeof(FadeBehaviour));
		var background = Make("Background", typeof(RectTransform), typeof(RawImage), typeof(BlackMenu)).GetComponent<BlackMenu>();
		background.DefaultMaterial = new Material("Default");
		background.ZeroStateMaterial = new Material("Animated");
		// The bound is inclusive, so this makes fourteen textures, "background 0" to "background
		// 13".
		for (int i = 0; i <= 13; i++)
			Set(background, "StateTexture" + i, new Texture2D("background " + i));

		var menu = Make("Canvas/Main Menu", typeof(RectTransform), typeof(MainMenu)).GetComponent<MainMenu>();
		// Seven option strings, matching the seven option texts on the next line.
		Set(menu, "menuStrings", new[] { "Quickplay", "Versus", "Practice", "Online", "News", "Settings", "Quit" });
		Set(menu, "optionTexts", Texts("Canvas/Main Menu/Option", 7));
		Set(menu, "buildVersion", Text("Canvas/Main Menu/Build Version"));
		Set(menu, "buildTag", Text("Canvas/Main Menu/Build Tag"));
		Set(menu, "remoteIconAndSourceUpdater", Make("Canvas/Main Menu/Updater", typeof(RemoteIconAndSourceUpdater)).GetComponent<RemoteIconAndSourceUpdater>());
		Set(menu, "controlMapper", Make("Canvas/Control Mapper", typeof(ControlMapper)).GetComponent<ControlMapper>());
		menu.BackgroundPanel = background.gameObject;

		var music = Make("Canvas/Main Menu/Menu Music", typeof(RectTransform), typeof(MenuMusic), typeof(MenuMusicProgress));
		music.GetComponent<MenuMusic>().NowPlaying = Text("Canvas/Main Menu/Menu Music/Now Playing");
		Set(music.GetComponent<MenuMusicProgress>(), "progressSlider", Make("Canvas/Main Menu/Menu Music/Progress", typeof(RectTransform), typeof(Slider)).GetComponent<Slider>());
		menu.MenuMusicPlayer = music.GetComponent<MenuMusic>();

		var news = Make("Canvas/Main Menu/News", typeof(RectTransform), typeof(News)).GetComponent<News>();
		news.TitleText = Text("Canvas/Main Menu/News/Title");
		news.BodyText = Text("Canvas/Main Menu/News/Body");
		// The news texts start hidden.
		news.TitleText.enabled = news.BodyText.enabled = false;
		Set(menu, "news", news);

		var scan = Make("Canvas/Song Scan", typeof(RectTransform), typeof(SongScan)).GetComponent<SongScan>();
		scan.StatusText = Text("Canvas/Song Scan/Status");
		Set(menu, "songScan", scan);

		var songSelect = Make("Canvas/Song Select", typeof(RectTransform), typeof(SongSelect)).GetComponent<SongSelect>();
		// The song list shows eight rows.
		Set(songSelect, "optionTexts", Texts("Canvas/Song Select/Song", 8));
		songSelect.MainMenuObject = menu.gameObject;
		Set(menu, "songSelect", songSelect.gameObject);

		GlobalVariables.RegisterSettings();
		var settings = Make("Canvas/Settings", typeof(RectTransform), typeof(InGameSettingsMenu)).GetComponent<InGameSettingsMenu>();
		// One text for each int setting, plus one more.
		Set(settings, "optionTexts", Texts("Canvas/Settings/Setting", InGameSettingsMenu.IntSettings.Count() + 1));
		settings.ReturnTo = menu.gameObject;
		Set(menu, "settingsMenu", settings.gameObject);

		var online = Make("Canvas/OnlineMenu", typeof(RectTransform), typeof(OnlineMenu)).GetComponent<OnlineMenu>();
		online.latencyText = Text("Canvas/OnlineMenu/Latency");
		online.gameModeText = Text("Canvas/OnlineMenu/Game Mode");
		// Adds the chat, the four player plates and selection panels, and the setlist. It pairs
		// the song select with the setlist in online.songSelection.
		OnlineMenuScene(online, songSelect);
		Set(menu, "onlineMenu", online.gameObject);

		Set(menu, "analyticsDialog", Make("Canvas/Analytics Dialog", typeof(RectTransform)));
		Set(menu, "confirmMenu", Popup("Canvas/Confirm"));
		Set(menu, "notSupportedMenu", Popup("Canvas/Not Supported"));
		Set(menu, "v1popup", Popup("Canvas/V1 Popup"));

		// Hidden only after all wiring is done, so each screen stays closed until the menu opens
		// it.
		foreach (var hidden in new Component[] { songSelect, settings, online })
			hidden.gameObject.SetActive(false);
		// Found by path because it was created inline without a variable to hold it.
		GameObject.Find("Canvas/Analytics Dialog").SetActive(false);
	}

	/// <summary>A confirmation popup, closed until a menu opens it.</summary>
	public static ConfirmationMenu Popup(string path)
	{
		// Each popup has four texts and starts inactive, so it appears only when a menu activates
		// it.
		var popup = Make(path, typeof(RectTransform), typeof(ConfirmationMenu)).GetComponent<ConfirmationMenu>();
		popup.HeaderText = Text(path + "/Header");
		popup.MessageText = Text(path + "/Message");
		popup.YesText = Text(path + "/Yes");
		popup.NoText = Text(path + "/No");
		popup.gameObject.SetActive(false);
		return popup;
	}
}
