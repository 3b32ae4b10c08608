using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The pause menu and practice mode in the Gameplay scene, paused by Start (action 16); the bot plays.</summary>
public class PauseTests
{
	// 120 BPM: a note every 0.5 s from 2.0 s (a 0.5 s sustain) to 9.5 s; sections Intro (0 s), Verse (4.0 s) and Chorus (7.0 s); the end at 12.5 s.
	const string Chart = "[Song]\n{\n  Resolution = 192\n}\n[SyncTrack]\n{\n  0 = B 120000\n}\n[Events]\n{\n  0 = E \"section Intro\"\n" +
		"  1536 = E \"section Verse\"\n  2688 = E \"section Chorus\"\n  4800 = E \"end\"\n}\n[ExpertSingle]\n{\n";

	/// <summary>
	/// The log is shared by all tests in the class and cleared by each Start.
	/// </summary>
	static readonly List<string> Log = new List<string>();

	static string Press(float time, string key) => $"{time} key {key} down\n{time + 0.05f} key {key} up\n";

	static string Pause(float time) => $"{time} button 0 16 down\n{time + 0.05f} button 0 16 up\n";

	static string Downs(float time, int count) => string.Concat(Enumerable.Range(0, count).Select(i => Press(time + i * 0.1f, "DownArrow")));

	/// <summary>Songs "t" (16 notes, 13 s) and "u" (the same, Second Song), the bot's (or the given) profile and settings; the scene starts with the given input.</summary>
	static void Start(string scene, string input, string profile = "bot = 1\n")
	{
		// Notes come every 192 ticks (0.5 s at 120 BPM) from tick 768 (2.0 s), with frets cycling
		// 0 to 3. Only the first note has a 192-tick (0.5 s) sustain.
		string notes = Chart + string.Concat(Enumerable.Range(0, 16).Select(i => $"  {768 + i * 192} = N {i % 4} {(i == 0 ? 192 : 0)}\n")) + "}\n";
		var data = new GameData().Profile(1, profile).File("settings.ini", "[Settings]\nsong_speed = 100\n")
			.File("songs/t/song.ini", "[song]\nname = Pause Song\nartist = Tester\nsong_length = 13000\n").File("songs/t/notes.chart", notes)
			.File("songs/u/song.ini", "[song]\nname = Second Song\nartist = Tester\nsong_length = 13000\n").File("songs/u/notes.chart", notes);
		data.Wav("songs/t/song.wav", 14);
		data.Wav("songs/u/song.wav", 14);
		Log.Clear();
		Debug.Logged = Log.Add;
		// The song folder is used only when the Gameplay scene is started directly. It is cleared
		// afterwards so the next Start does not pick it up.
		Host.SongFolder = scene == "Gameplay" ? "t" : null;
		Host.Start(scene, input);
		Host.SongFolder = null;
	}

	static string Screen()
	{
		// Any logged exception fails the test before the screen is checked.
		Assert.DoesNotContain(Log, line => line.StartsWith("Exception:"));
		return Host.Screen();
	}

	static int SongStarts => Log.Count(line => line.StartsWith("Song started"));

	/// <summary>
	/// GameObject.Find returns null for a missing path, so this throws if the text is absent.
	/// </summary>
	static string Text(string path) => GameObject.Find(path).GetComponent<TextMeshProUGUI>().text;

	// Main Menu, Practice, the song: it starts at 1.017 s.
	static readonly string ToPractice = Downs(0.3f, 2) + Press(0.5f, "Return") + Press(1f, "Return");

	[Fact]
	public void PauseHoldsTheSongResumeGoesOnRestartAndQuitGoThroughTheirConfirmations()
	{
		Start("Gameplay", Pause(2f) + Press(2.6f, "Return") + Pause(3.7f) + Downs(3.9f, 1) + Press(4.1f, "Return") + Press(4.3f, "Return") +
			Pause(5.2f) + Downs(5.4f, 6) + Press(6.2f, "Return") + Press(6.4f, "Return"));
		// With quit false, the scene stays up between runs; only the last run of a test leaves it
		// out.
		Host.Run(2.5f, quit: false);
		string screen = Screen();
		Assert.Contains("Canvas/Pause Menu/Paused: \"PAUSED\"", screen);
		Assert.Contains("Canvas/Pause Menu/Section Name: \"Intro\"", screen);
		Assert.Contains("Canvas/Pause Menu/Song Details/Name: \"Pause Song\"", screen);
		Assert.Contains("Canvas/Pause Menu/Option 1: \"Resume\"", screen);
		Assert.Contains("Canvas/Pause Menu/Score Warning: \"Scores are not saved when a bot plays.\"", screen);
		Assert.Contains("Canvas/Pause Menu/Option 7: \"Quit\"", screen);
		Assert.DoesNotContain("Audio:", screen);
		Assert.Equal(0f, Time.timeScale);
		// The song started at 0.017 s and was paused at 2.0 s: 2.0 − 0.017 = 1.983 s.
		Assert.Equal(1.983, BassAudioManager.Instance.GetPlaybackPosition(), 3);

		Host.Run(0.5f, quit: false);
		screen = Screen();
		Assert.DoesNotContain("Canvas/Pause Menu", screen);
		Assert.Contains("Audio: song.wav at 2.383 s", screen);
		Assert.False(GameManager.Instance.IsPaused);

		Host.Run(1.2f, quit: false);
		Assert.Contains("Canvas/Pause Menu/Confirm/Header: \"Are you sure you want to restart?\"", Screen());
		Host.Run(0.8f, quit: false);
		Assert.Equal(2, SongStarts);
		Assert.Contains("Audio: song.wav at 0.683 s", Screen());

		Host.Run(1.25f, quit: false);
		Assert.Contains("Canvas/Pause Menu/Confirm/Header: \"Are you sure you want to quit?\"", Screen());
		Host.Run(0.3f);
		Assert.Contains("Canvas/Main Menu/Option 1: \"Quickplay\"", Screen());
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void PracticeSetsAAndBRestartsOnlyThatPartLoopsItCountsItPlaysAChosenSectionAndRestartsAHeldSustainAsCharted()
	{
		// Paused at 5.18 s: B set there, A set there and moved back 8 steps of 0.25 s (3.18 s); then Restart Section.
		string input = ToPractice + Pause(6.2f) + Downs(6.4f, 2) + Press(6.6f, "Return") + Press(6.7f, "UpArrow") + Press(6.8f, "Return") +
			string.Concat(Enumerable.Range(0, 8).Select(i => Press(7f + i * 0.1f, "LeftArrow"))) + Downs(7.9f, 3) + Press(8.3f, "Return");
		// Paused again (Restart Section still chosen): New Section, the second one (Verse, 4.0 to 7.0 s).
		input += Pause(10.8f) + Downs(11f, 1) + Press(11.2f, "Return") + Downs(11.4f, 1) + Press(11.6f, "Return");
		Start("Main Menu", input);
		Host.Run(8.2f, quit: false);
		string screen = Screen();
		Assert.Contains("Canvas/Pause Menu/Option 2: \"Set A Position\"", screen);
		Assert.Contains("Canvas/Pause Menu/A Position: \"A: 00:00:03\"", screen);
		Assert.Contains("Canvas/Pause Menu/B Position: \"B: 00:00:05\"", screen);

		Host.Run(2f, quit: false);
		screen = Screen();
		var game = GameManager.Instance;
		Assert.Equal(16, game.NoteTrack.SourceTrack.Notes.Count);
		// A..B runs from 3.18 to 5.18 s and holds the notes at 3.5, 4.0, 4.5 and 5.0 s. Their
		// ticks are seconds × 384, for example 3.5 × 384 = 1344.
		Assert.Equal(new uint[] { 1344, 1536, 1728, 1920 }, game.PracticePlayer.Notes.Select(note => note.Tick));
		// Practice narrows the track's own note list rather than copying it.
		Assert.Same(game.NoteTrack.Notes, game.PracticePlayer.Notes);
		Assert.Contains("Audio: song.wav at 5.08", screen);
		Assert.Contains("Canvas/Practice/Practice Row(Clone)/Value: \"<b>100</b>%\"", screen);
		Assert.Contains("Canvas/Practice/Practice Row(Clone)/Value: \"<b>4</b>/<b>4</b>\"", screen);
		Assert.Contains("Canvas/Practice/Practice Row(Clone)/Value: \"<b>1.5</b> nps\"", screen);
		Assert.Contains("Canvas/Practice/Sections/Label: \"\"", screen);
		Host.Run(0.4f, quit: false); // past B, A..B again, its hits counted afresh
		screen = Screen();
		Assert.Contains("Audio: song.wav at 3.46", screen);
		Assert.Contains("Canvas/Practice/Practice Row(Clone)/Value: \"<b>0</b>/<b>4</b>\"", screen);

		Host.Run(0.9f, quit: false);
		Assert.Contains("Canvas/Sections/Section 2: \"Verse\"", Screen());
		Host.Run(3.1f);
		screen = Screen();
		Assert.Contains("Canvas/Practice/Sections/Label: \"Verse\"", screen);
		// Verse, from 4.0 to 7.0 s, holds the six notes from 4.0 to 6.5 s.
		Assert.Contains("Canvas/Practice/Practice Row(Clone)/Value: \"<b>6</b>/<b>6</b>\"", screen);
		// Restarting a section does not count as a new song start.
		Assert.Equal(1, SongStarts);

		// By hand: the 2.0 s sustain struck and let go at 2.29 s; Restart Section (the song from 0 s at 4.3 s) and it is struck on time again.
		static string Strike(float time, float hold) => $"{time - 0.05f} button 0 0 down\n{time} button 0 5 down\n{time + 0.05f} button 0 5 up\n{time + hold} button 0 0 up\n";
		// The empty profile turns the bot off, so the notes are played by hand. The song starts at
		// 1.017 s, so 3.017 s is the sustain at 2.0 s, and 6.3 s is 2.0 s after the restart at 4.3
		// s.
		Start("Main Menu", ToPractice + Strike(3.017f, 0.29f) + Pause(3.6f) + Downs(3.8f, 4) + Press(4.3f, "Return") + Strike(6.3f, 0.1f), "");
		Host.Run(6.6f);
		// The hit count started over with the section, and the re-struck sustain is its one hit.
		Assert.Contains("Canvas/Practice/Practice Row(Clone)/Value: \"<b>1</b>/<b>16</b>\"", Screen());
	}

	[Fact]
	public void OfflineSetlistSkipSongPlaysTheSecondSongWhoseResultsEndTheSetlistInSongSelect()
	{
		// Quickplay; Y on Pause Song and Second Song, X plays the setlist (0.917 s); paused, Skip Song, Yes.
		Start("Main Menu", Press(0.3f, "Return") + Press(0.5f, "Y") + Downs(0.6f, 1) + Press(0.7f, "Y") + Press(0.9f, "X") +
			Pause(2f) + Downs(2.2f, 2) + Press(2.4f, "Return") + Press(2.6f, "Return") + Press(15.7f, "Return"));
		Host.Run(2.5f, quit: false);
		Assert.Contains("Canvas/Pause Menu/Option 3: \"Skip Song\"", Screen());
		Host.Run(13f, quit: false);
		// Both songs of the setlist start, the second one after Skip Song.
		Assert.Equal(new[] { "Song started: Pause Song at 0.917 s", "Song started: Second Song at 2.017 s" }, Log.Where(line => line.StartsWith("Song started")));
		Assert.Contains("Canvas/Results/Title: \"Second Song\"", Screen());
		Host.Run(0.5f);
		Assert.Contains("Canvas/Song Select/Song 2: \"Second Song\"", Screen());
		Assert.False(GlobalVariables.Instance.IsSetlistActive);
	}

	[Fact]
	public void DeclinedConfirmationKeepsThePauseMenuPausesWarnThenStopTheScoreAndASpeedChangeAsksToRestart()
	{
		// Restart declined by No, then by Cancel: neither the answer nor the menu beneath acts on the key.
		Start("Gameplay", Pause(2f) + Downs(2.2f, 1) + Press(2.4f, "Return") + Downs(2.6f, 1) + Press(2.8f, "Return") + Press(3.2f, "Return") + Press(3.4f, "Escape"));
		Host.Run(3f, quit: false);
		Assert.False(GameObject.Find("Canvas/Pause Menu/Confirm"));
		Assert.Equal("Restart", GameManager.Instance.PauseMenu.SelectedOption);
		Host.Run(0.3f, quit: false);
		Assert.Contains("Canvas/Pause Menu/Confirm/Header: \"Are you sure you want to restart?\"", Screen());
		Host.Run(0.3f);
		Assert.False(GameObject.Find("Canvas/Pause Menu/Confirm"));
		Assert.True(GameManager.Instance.IsPaused);
		Assert.Contains("Canvas/Pause Menu/Option 2: \"Restart\"", Screen());
		Assert.Equal(1, SongStarts);

		// Four pauses, each resumed by Cancel: the third warns, the fourth stops the score being saved.
		Start("Gameplay", string.Concat(Enumerable.Range(0, 4).Select(i => Pause(1f + i) + Press(1.5f + i, "Escape"))), "");
		Host.Run(3.3f, quit: false);
		Assert.Equal("Pausing again will stop the score from being saved.", Text("Canvas/Pause Menu/Score Warning"));
		Host.Run(1f);
		Assert.Equal("Scores are not saved after pausing too often.", Text("Canvas/Pause Menu/Score Warning"));
		Assert.Equal(ScoreDisableReason.Pause, GlobalVariables.Instance.ScoreDisabledReason);
		Assert.Equal(4, GameManager.Instance.PauseCount);

		// Song Settings: 95 %; back, Resume asks to restart, Restart plays the song at 95 %.
		Start("Gameplay", Pause(2f) + Downs(2.2f, 3) + Press(2.6f, "Return") + Press(2.8f, "LeftArrow") + Press(3f, "Escape") + Press(3.2f, "Escape") + Press(3.4f, "Return"));
		Host.Run(2.9f, quit: false);
		Assert.Contains("Canvas/Song Settings/Setting 1: \"Song Speed: 95%\"", Screen());
		Host.Run(0.4f, quit: false);
		Assert.Contains("Canvas/Pause Menu/Confirm/Header: \"You must restart, settings were changed\"", Screen());
		Host.Run(1.1f);
		Assert.Equal(2, SongStarts);
		Assert.Equal(95, GameOptions.SongSpeed.CurrentValue);
		Assert.Contains("Audio: song.wav at 0.934 s", Screen()); // 0.983 s of play since 3.417 s, at 95 %
	}
}
