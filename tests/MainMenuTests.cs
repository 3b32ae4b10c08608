/*
 * Drives the Main Menu scene through Host with scripted key and controller input built by Press
 * and Button, each test in a fresh GameData folder, since the GameData constructor points
 * Host.DataDir at it. Each step starts a scene, runs frames with Host.Run, then reads the screen
 * print, a saved file or global state; quit: false keeps the scene alive so a later Run or check
 * can continue it. A test that needs a new data folder makes another GameData or sets Host.DataDir
 * back itself.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MainMenuTests
{
	/// <summary>
	/// Writes a key's down and its up 0.05 s later, e.g. Press(0.5f, "Return") gives lines at 0.5
	/// and 0.55; Button does the same for controller 0's action number.
	/// </summary>
	static string Press(float time, string key) => $"{time} key {key} down\n{time + 0.05f} key {key} up\n";

	static string Button(float time, int action) => $"{time} button 0 {action} down\n{time + 0.05f} button 0 {action} up\n";

	[Fact]
	public void QuickplayScansThenSongSelectPlaysTheChosenSongWhileTheMenuMusicRuns()
	{
		// Two songs so the scan reports "2 songs found"; Alpha has a 30-second stem and a
		// 30-second preview.wav.
		var data = new GameData().Song("a", "Alpha", seconds: 30).Song("b", "Beta").Profile(1);
		data.Wav("songs/a/preview.wav", 30);
		Host.Start("Main Menu", Press(0.5f, "Return") + Press(1f, "Escape"));
		Host.Run(3f, quit: false);
		Assert.Contains("Canvas/Song Scan/Status: \"2 songs found\"", Host.Screen());
		Assert.Contains("Canvas/Main Menu/Menu Music/Now Playing: \"Alpha - Tester\"", Host.Screen());
		Assert.True(BassAudioManager.Instance.IsPlaying);
		Assert.True(Object.FindObjectOfType<UnityEngine.UI.Slider>().value > 0f);
		// The window loses the focus and gets it back: Alpha's preview pauses and plays on.
		double at = BassAudioManager.Instance.GetPlaybackPosition();
		// Engine.Call invokes OnApplicationFocus by name, losing and regaining focus with no frame
		// between, so one more second of frames must move the position by exactly one second, to
		// two decimals.
		Engine.Call(BassAudioManager.Instance, "OnApplicationFocus", false);
		Engine.Call(BassAudioManager.Instance, "OnApplicationFocus", true);
		Host.Run(1f, quit: false);
		Assert.Contains("Audio: preview.wav", Host.Screen());
		Assert.Equal(at + 1, BassAudioManager.Instance.GetPlaybackPosition(), 2);

		// Same data folder: Return, DownArrow, Return; Beta is Song 2 by 1.2 s, and by 2.2 s the
		// Gameplay HUD shows with Beta as the current song.
		Host.Start("Main Menu", Press(0.5f, "Return") + Press(1f, "DownArrow") + Press(1.5f, "Return"));
		Host.Run(1.2f, quit: false);
		Assert.Contains("Canvas/Song Select/Song 2: \"Beta\"", Host.Screen());
		Host.Run(1f);
		Assert.Contains("HUD/Score/x1: sprite", Host.Screen());
		Assert.Equal("Beta", GlobalVariables.Instance.CurrentSong.Name);
		Assert.False(GlobalVariables.Instance.IsPracticeMode);
	}

	[Fact]
	public void ASecondStartWithTheSongsKeptPlaysTheMenuMusicAtOnceUntilTheSettingsScreenOpensCalibration()
	{
		var kept = new GameData().Song("a", "Alpha", seconds: 30).Profile(1);
		Host.Start("Main Menu", Press(0.5f, "Return"));
		Host.Run(1f);
		// This GameData points Host.DataDir at a folder holding only Beta, and the menu shows no
		// music there.
		new GameData().Song("b", "Beta");
		Host.Start("Main Menu");
		Host.Run(0.5f);
		Assert.Contains("Canvas/Main Menu/Menu Music/Now Playing: \"\"", Host.Screen());

		// Back on Alpha's folder, its menu music plays by 0.5 s, before any key; the later keys
		// reach the calibration screen, which lists no audio.
		Host.DataDir = kept.Dir;
		Host.Start("Main Menu", Press(1f, "UpArrow") + Press(1.2f, "UpArrow") + Press(1.4f, "Return") + Press(1.6f, "UpArrow") + Press(1.8f, "Return"));
		Host.Run(0.5f, quit: false);
		Assert.Contains("Canvas/Main Menu/Menu Music/Now Playing: \"Alpha - Tester\"", Host.Screen());
		Host.Run(1.7f);
		Assert.Contains("Canvas/Start: \"Press any button to start the audio calibration", Host.Screen());
		Assert.DoesNotContain("Audio: ", Host.Screen());
	}

	[Fact]
	public void SettingChangedByControllerIsSavedAndTheProfilesColourProfileColoursItsNotes()
	{
		// Green is set to #FF00FF, which the check below reads as RGBA(1.000, 0.000, 1.000).
		var data = new GameData().Song("a", "Alpha").Profile(1, "color_profile = Neon\n").File("profiles/colors/Neon.ini", "[Colors]\nguitar_note_green = #FF00FF\n");
		Host.Start("Main Menu", Button(0.5f, 5) + Button(0.6f, 5) + Button(0.8f, 0) + Button(1f, 4) + Button(1.2f, 1));
		Host.Run(1.1f, quit: false);
		Assert.Contains("Canvas/Settings/Setting 1: \"audio_driver: 1\"", Host.Screen());
		Host.Run(1f);
		Assert.Contains("audio_driver = 1", data.Read("settings.ini"));
		Assert.True(GameObject.Find("Canvas/Main Menu"));
		// The players entry at index 1 is asserted inactive, as only player1.ini exists.
		Assert.False(GlobalVariables.Instance.Players[1].IsActive);

		// Player 1 plays song "a": its green notes (the chord at 1.0 s) are Neon's magenta, its red ones the default red.
		Host.SongFolder = "a";
		Host.Start("Gameplay");
		Host.SongFolder = null;
		Host.Run(0.5f);
		// The note at x -1.00 has the profile's magenta, the next at -0.50 the default red.
		Assert.Matches(@"Note\(Clone\): sprite strum note at \(-1\.00, .* RGBA\(1\.000, 0\.000, 1\.000, 1\.000\)\n.*at \(-0\.50, .* RGBA\(1\.000, 0\.000, 0\.000", Host.Screen());
	}

	[Fact]
	public void NoSongsAsksToScanQuitCanBeDeclinedAndNewsSteps()
	{
		new GameData().File("news.json", "{\"news\":[{\"name\":\"One\",\"date\":\"d1\",\"excerpt\":\"e1\",\"url\":\"u1\"},{\"name\":\"Two\",\"date\":\"d2\",\"excerpt\":\"e2\",\"url\":\"u2\"}]}");
		Host.Start("Main Menu", Press(0.5f, "Return"));
		Host.Run(1f);
		Assert.Contains("Canvas/Confirm/Header: \"No songs were found!\"", Host.Screen());

		Host.Start("Main Menu", Press(0.5f, "UpArrow") + Press(0.7f, "Return") + Press(0.9f, "DownArrow") + Press(1.1f, "Return"));
		Host.Run(1.5f);
		Assert.False(Engine.QuitRequested);
		Assert.DoesNotContain("Canvas/Confirm", Host.Screen());

		// Log lines go to a local list to catch "OpenURL u2", then back to the console so later
		// tests do not write into it.
		var logged = new System.Collections.Generic.List<string>();
		Debug.Logged = logged.Add;
		Host.Start("Main Menu", Press(0.5f, "UpArrow") + Press(0.6f, "UpArrow") + Press(0.7f, "UpArrow") + Press(0.9f, "Return") + Press(1.1f, "RightArrow") + Press(1.3f, "Return"));
		Host.Run(1.5f);
		Debug.Logged = System.Console.WriteLine;
		Assert.Contains("Canvas/Main Menu/News/Title: \"Two  d2\"", Host.Screen());
		Assert.Contains("OpenURL u2", logged);
	}

	/// <summary>The build tag shows each tag of a list of one, and with none the menu goes on: the tag loop waits between rounds.</summary>
	[Fact]
	public void TheBuildTagLoopShowsAListOfOneAndWaitsOnAnEmptyOne()
	{
		// Two rounds: a tag list of one and an empty list, set after Host.Start but before any
		// frame runs.
		foreach (var tags in new[] { new[] { "Only tag" }, new string[0] })
		{
			new GameData();
			Host.Start("Main Menu");
			GlobalVariables.Instance.forcedEOLStrings = tags;
			GlobalVariables.Instance.buildTagStrings = new string[0];
			// Frames run on a task with a 60-second wait, so a tag loop that never yields fails
			// the test instead of hanging it.
			Assert.True(System.Threading.Tasks.Task.Run(() => Host.Run(16f)).Wait(60000), "the frames stopped");
			// The expected tag is the list joined: "Only tag", or empty for the empty list.
			Assert.Contains("Canvas/Main Menu/Build Tag: \"" + string.Concat(tags) + "\"", Host.Screen());
		}
	}
}
