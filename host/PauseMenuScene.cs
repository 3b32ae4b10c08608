// The Gameplay scene's pause objects (what Unity would load from its asset): the pause menu with its option lists,
// texts, faders, seek icons, song details and confirmation popup; the settings and song settings screens and the
// practice section list that it opens; the practice panel with its row prefab.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Builds the pause menu and everything it opens: settings, song settings, the practice section
	/// list and the practice panel. Each is linked both ways with the GameManager or the pause
	/// menu, then closed except for the practice panel.
	/// </summary>
	static void PauseMenuScene(GameManager game)
	{
		const string root = "Canvas/Pause Menu";
		var menu = Make(root, typeof(RectTransform), typeof(PauseMenu), typeof(CanvasFader)).GetComponent<PauseMenu>();
		menu.Game = game;
		game.PauseMenu = menu;
		Set(menu, "menuStrings", new[] { "Resume", "Restart", "Practice", "Song Settings", "Options", "New Song", "Quit" });
		Set(menu, "practiceMenuStrings", new[] { "Resume", "Set A Position", "Set B Position", "Clear A/B", "Restart Section", "New Section", "Quickplay", "Song Settings", "Options", "New Song", "Quit" });
		Set(menu, "setlistStrings", new[] { "Resume", "Restart", "Skip Song", "Song Settings", "Options", "New Song", "Quit" });
		Set(menu, "quickplayMultiplayer", new[] { "Resume", "Restart", "Song Settings", "Options", "New Song", "Quit" });
		Set(menu, "hostStrings", new[] { "Resume", "Restart", "Skip Song", "Options", "End Setlist" });
		Set(menu, "clientStrings", new[] { "Resume", "Options", "Quit" });

		var paused = Text(root + "/Paused");
		var warning = Text(root + "/Score Warning");
		var sectionTitle = Text(root + "/Section Title");
		var sectionName = Text(root + "/Section Name");
		Set(menu, "pausedText", paused);
		Set(menu, "scoreWarning", warning);
		Set(menu, "currentSectionTitle", sectionTitle);
		Set(menu, "currentSectionName", sectionName);
		var fader = menu.GetComponent<CanvasFader>();
		var aPosition = Text(root + "/A Position");
		var bPosition = Text(root + "/B Position");
		Set(menu, "APosText", aPosition);
		Set(menu, "BPosText", bPosition);
		// The fader gets the same six text objects that were handed to the menu, so fading changes
		// exactly what the menu shows.
		fader.Texts = new[] { paused, warning, sectionTitle, sectionName, aPosition, bPosition };
		Set(menu, "fader", fader);

		var details = Make(root + "/Song Details", typeof(RectTransform), typeof(SongDetails), typeof(CanvasFader)).GetComponent<SongDetails>();
		details.NameText = Text(root + "/Song Details/Name");
		details.ArtistText = Text(root + "/Song Details/Artist");
		details.GetComponent<CanvasFader>().Texts = new[] { details.NameText, details.ArtistText };
		Set(menu, "songDetails", details);
		// One CanvasFader serves as both the song details' own fader and the menu's fader for
		// persistent elements.
		Set(menu, "persistantElementsFader", details.GetComponent<CanvasFader>());

		Set(menu, "optionTexts", Texts(root + "/Option", 11));
		Set(menu, "backgroundObjects", Enumerable.Range(1, 11).Select(i => Make(root + "/Option Background " + i, typeof(RectTransform), typeof(Image)).GetComponent<Image>()).ToArray());
		var seekIcons = new[] { UiImage(root + "/Seek Left", "seek left").gameObject, UiImage(root + "/Seek Right", "seek right").gameObject };
		// Both seek icons start hidden.
		foreach (var icon in seekIcons)
			icon.SetActive(false);
		Set(menu, "seekNavIconObjs", seekIcons);
		Set(menu, "confirmMenu", Popup(root + "/Confirm"));

		// The Gameplay scene builds its own "Canvas/Settings", so it registers the settings itself
		// before counting IntSettings.
		GlobalVariables.RegisterSettings();
		var settings = Make("Canvas/Settings", typeof(RectTransform), typeof(InGameSettingsMenu)).GetComponent<InGameSettingsMenu>();
		// Sized the same way as the main menu's settings: one text for each int setting, plus one
		// more.
		Set(settings, "optionTexts", Texts("Canvas/Settings/Setting", InGameSettingsMenu.IntSettings.Count() + 1));
		settings.ReturnTo = menu.gameObject;
		menu.InGameSettings = settings;

		var songSettings = Make("Canvas/Song Settings", typeof(RectTransform), typeof(SongSettingsMenu)).GetComponent<SongSettingsMenu>();
		// The song settings screen has a single option row.
		Set(songSettings, "optionTexts", Texts("Canvas/Song Settings/Setting", 1));
		songSettings.PauseMenu = menu;
		menu.SongSettings = songSettings;

		var sections = Make("Canvas/Sections", typeof(RectTransform), typeof(PracticeSectionMenu)).GetComponent<PracticeSectionMenu>();
		// The section list shows twenty rows.
		Set(sections, "optionTexts", Texts("Canvas/Sections/Section", 20));
		sections.Game = game;
		sections.PauseMenu = menu;
		game.SectionSelectMenu = sections.gameObject;

		var practice = Make("Canvas/Practice", typeof(RectTransform), typeof(PracticeUI)).GetComponent<PracticeUI>();
		Set(practice, "gameManager", game);
		var sectionDisplay = Make("Canvas/Practice/Sections", typeof(RectTransform), typeof(PracticeSectionDisplay)).GetComponent<PracticeSectionDisplay>();
		sectionDisplay.Label = Text("Canvas/Practice/Sections/Label");
		Set(practice, "sectionDisplay", sectionDisplay);
		// The row prefab is active itself, as a prefab asset is, and kept out of the scene under an inactive holder.
		Make("Prefabs/Practice Row", typeof(RectTransform), typeof(Image));
		Text("Prefabs/Practice Row/Label");
		Text("Prefabs/Practice Row/Value");
		// Looked up by path because the row was made without a variable; its Label and Value
		// children already exist at this point.
		Set(practice, "elementRowPrefab", GameObject.Find("Prefabs/Practice Row"));
		// Only the holder is deactivated, so the row keeps its own active flag. Host.Screen lists
		// only objects that are active in the hierarchy, so the row never appears on screen.
		GameObject.Find("Prefabs").SetActive(false);
		Set(menu, "practiceUI", practice);
		game.PracticeUI = practice;

		// The practice panel is left out of this list and stays active.
		foreach (var hidden in new Component[] { menu, settings, songSettings, sections })
			hidden.gameObject.SetActive(false);
	}
}
