using System;
using System.IO;
using System.Linq;
using StrikeCore;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The Gameplay scene as the program runs it: a song folder, a profile and settings made in a temp dir, an input script.</summary>
public class GameplayTests
{
	// 120 BPM, 192 ticks a beat (0.5 s): strums, a HOPO (3.167 s), a chord, a tap (4.0 s), a sustain, two star power phrases,
	// a chord split by sustain lengths (9.5 s), a solo; the song ends at 12.5 s.
	const string Song = @"[Song]
{
  Resolution = 192
}
[SyncTrack]
{
  0 = B 120000
}
[Events]
{
  4800 = E ""end""
}
[ExpertSingle]
{
  768 = N 0 0
  960 = N 1 0
  1152 = N 2 0
  1216 = N 3 0
  1344 = N 0 0
  1344 = N 1 0
  1536 = N 4 0
  1536 = N 6 0
  1728 = N 0 384
  2112 = N 1 0
  2304 = S 2 384
  2304 = N 2 0
  2496 = N 3 0
  2880 = S 2 192
  2880 = N 0 0
  3072 = N 1 0
  3264 = N 2 0
  3456 = N 3 0
  3648 = N 0 384
  3648 = N 1 0
  4032 = E solo
  4032 = N 2 0
  4224 = N 3 0
  4300 = E soloend
}";

	// Hits every note but the red one at 8.0 s, hammers the HOPO, taps the tap without a strum, whammies the sustain,
	// activates star power at 7.8 s and overstrums at 8.75 s. The song starts on the first frame (1/60 s).
	const string Play = @"
1.95 button 0 0 down
2.01 button 0 5 down
2.05 button 0 5 up
2.20 button 0 0 up
2.45 button 0 1 down
2.51 button 0 14 down
2.55 button 0 14 up
2.70 button 0 1 up
2.95 button 0 2 down
3.01 button 0 5 down
3.05 button 0 5 up
3.16 button 0 2 up
3.18 button 0 3 down
3.30 button 0 3 up
3.45 button 0 0 down
3.45 button 0 1 down
3.51 button 0 5 down
3.55 button 0 5 up
3.70 button 0 0 up
3.70 button 0 1 up
4.00 button 0 4 down
4.20 button 0 4 up
4.45 button 0 0 down
4.51 button 0 5 down
4.55 button 0 5 up
4.80 axis 0 17 1
5.30 axis 0 17 0
5.45 button 0 0 up
5.47 button 0 1 down
5.51 button 0 5 down
5.55 button 0 5 up
5.70 button 0 1 up
5.95 button 0 2 down
6.01 button 0 5 down
6.05 button 0 5 up
6.20 button 0 2 up
6.45 button 0 3 down
6.51 button 0 5 down
6.55 button 0 5 up
6.70 button 0 3 up
7.45 button 0 0 down
7.51 button 0 5 down
7.55 button 0 5 up
7.70 button 0 0 up
7.80 button 0 6 down
7.85 button 0 6 up
8.45 button 0 2 down
8.51 button 0 5 down
8.55 button 0 5 up
8.75 button 0 5 down
8.78 button 0 5 up
8.80 button 0 2 up
8.95 button 0 3 down
9.01 button 0 5 down
9.05 button 0 5 up
9.20 button 0 3 up
9.45 button 0 0 down
9.45 button 0 1 down
9.51 button 0 5 down
9.55 button 0 5 up
9.70 button 0 1 up
10.40 button 0 0 up
10.45 button 0 2 down
10.51 button 0 5 down
10.55 button 0 5 up
10.70 button 0 2 up
10.95 button 0 3 down
11.01 button 0 5 down
11.05 button 0 5 up
11.20 button 0 3 up";

	// Strums with no fret held from 2.1 s on: overstrums, and every note goes by.
	static readonly string Overstrums = string.Join("\n", Enumerable.Range(0, 30).Select(i => $"{2.1 + i * 0.2:0.00} button 0 5 down\n{2.15 + i * 0.2:0.00} button 0 5 up"));

	/// <summary>Writes a data folder (song "t" with a guitar and a backing stem, player 1's profile, settings) and starts the scene.</summary>
	static void Start(string chart, string input, string profile = "", string settings = "", string scene = "Gameplay", int songMs = 13000)
	{
		// Each call gets a new folder, so no kept score or profile from an earlier start is read.
		string dir = Path.Combine(Path.GetTempPath(), "gameplay-" + Guid.NewGuid().ToString("N"));
		string song = Path.Combine(dir, "songs", "t");
		Directory.CreateDirectory(song);
		Directory.CreateDirectory(Path.Combine(dir, "profiles"));
		File.WriteAllText(Path.Combine(song, "notes.chart"), chart);
		// song_length is in milliseconds, like songMs.
		File.WriteAllText(Path.Combine(song, "song.ini"), $"[song]\nname = Test Song\nsong_length = {songMs}\n");
		// Each stem lasts a second past the song length: 13000 gives 14 s of audio.
		foreach (string stem in new[] { "guitar", "song" })
			Wav(Path.Combine(song, stem + ".wav"), songMs / 1000f + 1f);
		File.WriteAllText(Path.Combine(dir, "profiles", "player1.ini"), "[Profile]\nplayer_name = Ana\n" + profile);
		// Extra settings lines follow the defaults. The no_fail = 1 and song_speed = 99 runs rely
		// on the later line taking effect.
		File.WriteAllText(Path.Combine(dir, "settings.ini"), "[Settings]\nno_fail = 0\nsong_speed = 100\nmute_on_miss = 1\n" + settings);
		// Logs go to Log from here on, emptied first, so Screen sees only this start's lines.
		Log.Clear();
		Debug.Logged = Log.Add;
		Host.DataDir = dir;
		// Only the Gameplay scene is given the song. The menu scenes reach it through their input
		// script.
		Host.SongFolder = scene == "Gameplay" ? "t" : null;
		Host.Start(scene, input);
		// The folder is cleared once the scene has started, so a later Host.Start without one does
		// not reuse it.
		Host.SongFolder = null;
	}

	static readonly System.Collections.Generic.List<string> Log = new System.Collections.Generic.List<string>();

	/// <summary>The screen print, once the run has logged no exception.</summary>
	static string Screen()
	{
		// A logged exception fails the test here, before any screen text is compared.
		Assert.DoesNotContain(Log, line => line.StartsWith("Exception:"));
		return Host.Screen();
	}

	/// <summary>
	/// This writes 8-bit mono PCM at 8000 Hz, one byte a sample: 14 s gives 112000 data bytes and a
	/// RIFF size of 112036.
	/// </summary>
	static void Wav(string path, float seconds)
	{
		int samples = (int)(seconds * 8000);
		using (var writer = new BinaryWriter(File.Create(path)))
		{
			// Write(char[]) puts out the chars alone, one byte each for these ASCII tags, with no
			// length prefix.
			writer.Write("RIFF".ToCharArray()); writer.Write(36 + samples); writer.Write("WAVEfmt ".ToCharArray());
			writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(8000); writer.Write((short)1); writer.Write((short)8);
			writer.Write("data".ToCharArray()); writer.Write(samples); writer.Write(new byte[samples]);
		}
	}

	static void Frames(float seconds)
	{
		// Frames run at 60 a second: 1 s is 60 calls to Engine.Frame, and 14 s is 840.
		for (int i = 0; i < Math.Round(seconds * 60); i++) Engine.Frame();
	}

	/// <summary>
	/// Single throws unless exactly one player is in the game, so the two-player run reads only the
	/// screen.
	/// </summary>
	static GuitarPlayer Player => (GuitarPlayer)GameManager.Instance.Players.Single();

	/// <summary>
	/// Find gives null for a missing path, which fails here with an exception rather than an
	/// assertion.
	/// </summary>
	static string Text(string path) => GameObject.Find(path).GetComponent<TextMeshProUGUI>().text;

	[Fact]
	public void FiveFretPlayHitsStrumsHopoTapChordSustainAndSplitChordMissesOverstrumsAndUsesStarPower()
	{
		Start(Song, Play);
		// 11.5 s stops short of the end event at tick 4800 (12.5 s).
		Host.Run(11.5f);
		// There is one note per tick: 3 is the HOPO, 4 the green-red chord, 5 the tap, 6 the
		// sustain and 11 red at 8.0 s. The split chord at 9.5 s is the exception and takes two
		// indices, 14 and 15.
		var notes = Player.Notes;
		Assert.True(notes[3].IsHopo() && notes[3].WasHit);
		Assert.True(notes[5].IsTap && notes[5].WasHit);
		Assert.True(notes[4].WasHit && notes[4].FretMask == 3);
		Assert.True(notes[6].IsSustainComplete);
		Assert.True(notes[15].IsSlave && notes[14].WasHit && notes[15].WasHit);
		Assert.True(notes[11].WasMissed && !notes[11].WasHit);
		// Eighteen notes with the split chord counted once make 17, and all but the red at 8.0 s
		// make 16.
		Assert.Equal(16, Player.NotesHit);
		Assert.Equal(1, Player.Overstrums);
		// 11 is notes 0 to 10 in a row before the miss. 4 is note 13, the split chord, 16 and 17,
		// after the overstrum at 8.75 s broke the streak.
		Assert.Equal(11, Player.MaxCombo);
		Assert.Equal(4, Player.CurrentCombo);
		// Both phrases, at ticks 2304 and 2880, were completed. Button 6 at 7.8 s deployed star
		// power, which is still on at 11.5 s.
		Assert.Equal(2, Player.StarPowersHitCount);
		Assert.True(Player.StarPowerActive);
		Assert.Equal(1650, Player.TotalScore);
		string screen = Screen();
		Assert.Contains("HUD/Streak/x1: sprite 4", screen);
		Assert.Contains("Sounds played: sp_awarded, sp_awarded, star_deployed, ", screen);

		// A green and blue chord strummed with red, yellow and blue held is not hit.
		Start(Short.Replace("768 = N 0 0", "768 = N 0 0\n  768 = N 3 0"), "1.95 button 0 1 down\n1.95 button 0 2 down\n1.95 button 0 3 down\n2.01 button 0 5 down\n2.05 button 0 5 up");
		Host.Run(2.3f);
		Assert.True(Player.Notes[0].IsChord && !Player.Notes[0].WasHit);
	}

	[Fact]
	public void FromTheMainMenuTheBotHitsEveryNoteAndTheResultsGoBackToSongSelect()
	{
		// Quickplay, then the first song: the song starts at 1.017 s and ends at 13.517 s.
		Start(Song, "0.5 key Return down\n0.55 key Return up\n1.0 key Return down\n1.05 key Return up\n14.2 key Return down\n14.25 key Return up", "bot = 1\n", scene: "Main Menu");
		// Fourteen seconds lands after the song ends at 13.517 s and before the Return at 14.2 s
		// leaves the results.
		Frames(14f);
		Assert.Equal("Test Song", Text("Canvas/Results/Title"));
		// 17/17: the split chord counts once here too.
		Assert.Equal("Ana: score 1750, notes 17/17, best streak 17, stars 3", Text("Canvas/Results/Stats"));
		Host.Run(1f);
		Assert.Contains("Canvas/Song Select/Song 1: \"Test Song\"", Screen());
	}

	[Fact]
	public void HudShowsAnEmptyStarPowerBarAtTheStartThenScoreStreakMultiplierStarsSoloCountdownSongProgressAndFrameRate()
	{
		// Four notes from 1.0 s (a solo on the last two), then a gap to 14.0 s.
		Start(Song.Substring(0, Song.IndexOf("[ExpertSingle]")).Replace("4800", "5760") + @"[ExpertSingle]
{
  384 = N 0 0
  576 = N 1 0
  768 = E solo
  768 = N 2 0
  960 = N 3 0
  1000 = E soloend
  5376 = N 0 0
}", "0.95 button 0 0 down\n1.01 button 0 5 down\n1.05 button 0 5 up\n1.2 button 0 0 up\n1.45 button 0 1 down\n1.51 button 0 5 down\n1.55 button 0 5 up\n1.7 button 0 1 up\n" +
			"1.95 button 0 2 down\n2.01 button 0 5 down\n2.05 button 0 5 up\n2.2 button 0 2 up\n2.45 button 0 3 down\n2.51 button 0 5 down\n2.55 button 0 5 up\n2.7 button 0 3 up", songMs: 16000);
		// A hundredth of a second shows the bar before any note. false keeps the scene going for
		// the next Run.
		Host.Run(0.01f, false);
		Assert.Contains("Player 1/Overlay/Star Power Bar/Fill: sprite star power fill at (0.00, 0.00) scale (0.00, 1.00) RGBA(0.000, 0.600, 1.000, 1.000)", Screen());
		Host.Run(5f);
		string screen = Screen();
		// At 5 s, four notes at 50 plus the solo's +200 make 400.
		Assert.Matches("HUD/Score/x100: sprite 4 .*\nHUD/Score/x10: sprite 0 .*\nHUD/Score/x1: sprite 0 ", screen);
		Assert.Contains("HUD/Streak/x1: sprite 4 ", screen);
		Assert.Contains("Player 1/Overlay/Combo/Multiplier: sprite x1 ", screen);
		Assert.Contains("HUD/Stars/Frame: sprite stars 2 ", screen);
		Assert.Contains("Player 1/Overlay/Solo/Text: \"+200 points\"", screen);
		// The last note is at 14.0 s; about 8.99 s away, the countdown shows 9.
		Assert.Contains("Player 1/Overlay/Countdown/Text: \"9\"", screen);
		// The fill reaches 3.71 at the end of the 16 s song. At 4.9 to 5.0 s of song time it is
		// that share of 3.71.
		Assert.InRange(GameObject.Find("HUD/Song Progress/Fill").transform.localScale.x, 3.71f * 4.9f / 16f, 3.71f * 5f / 16f);
		Assert.Contains("Canvas/FPS: \"60 FPS\"", screen);
	}

	// Three strum notes at 2.0, 2.5 and 3.0 s.
	const string Short = "[Song]\n{\n  Resolution = 192\n}\n[SyncTrack]\n{\n  0 = B 120000\n}\n[ExpertSingle]\n{\n  768 = N 0 0\n  960 = N 1 0\n  1152 = N 2 0\n}";

	static string RunShort(Modifier modifiers, string input = "", string profile = "bot = 1\n", float seconds = 3.5f)
	{
		Start(Short, input, profile + "modifiers = " + (int)modifiers + "\n");
		Host.Run(seconds);
		return Screen();
	}

	[Fact]
	public void ModifiersChangePlayAsTheirCodeSays()
	{
		// Mirrored, green 1, red 2 and yellow 4 become orange 16, blue 8 and yellow 4.
		Assert.Equal("16 8 4", string.Join(" ", Player_Masks(Modifier.MirrorMode)));
		Assert.Equal(3, Player.NotesHit);
		// Frets alone, with no strum, hit all three notes; the yellow is never released.
		RunShort(Modifier.AllTaps, "1.95 button 0 0 down\n2.2 button 0 0 up\n2.45 button 0 1 down\n2.7 button 0 1 up\n2.95 button 0 2 down", "");
		Assert.Equal(3, Player.NotesHit);
		// Only two frets are pressed, so 2 of 3 notes are hit.
		RunShort(Modifier.InstantSwitch, "1.95 button 0 0 down\n2.2 button 0 0 up\n2.45 button 0 1 down\n2.7 button 0 1 up", "");
		Assert.Equal(2, Player.NotesHit);
		RunShort(Modifier.None, "", "lefty_flip = 1\nbot = 1\n");
		// Lefty flip puts green on the right: x is 1 rather than -1.
		Assert.Equal(1f, GameObject.Find("Player 1/Neck/Fret 1").transform.localPosition.x);
		Assert.Matches("Player 1/Sidebar Left: sprite sidebar .* RGBA\\(1.000, 0.500, 0.000, 1.000\\)", RunShort(Modifier.NoSustains));
		RunShort(Modifier.SoloTrackOnly, "", "");
		Assert.Equal(ScoreDisableReason.Modifier, GlobalVariables.Instance.ScoreDisabledReason);
		RunShort(Modifier.Brutal, "", "");
		Assert.True(GameObject.Find("Player 1/Highway").GetComponent<SpriteRenderer>().color.a < 1f);
		Assert.DoesNotContain("Player 1/", RunShort(Modifier.AudioOnly));
		// At 1 s the notes at 2.0 and 2.5 s are on the highway, in their colours (with no colour profile), but not with NoNotes.
		Assert.Matches(@"Player 1/Note\(Clone\): sprite strum note at \(-1\.00, .* RGBA\(0\.000, 1\.000, 0\.000, 1\.000\)\n.*at \(-0\.50, .* RGBA\(1\.000, 0\.000, 0\.000", RunShort(Modifier.None, seconds: 1f));
		string noNotes = RunShort(Modifier.NoNotes, seconds: 1f);
		Assert.DoesNotContain("Neck/Fret 1/Base", noNotes);
		Assert.DoesNotContain("Note(Clone)", noNotes);
		Assert.Contains("Player 1/Highway: sprite highway", RunShort(Modifier.NoFretboard));
		Assert.DoesNotContain("Player 1/Highway:", RunShort(Modifier.NoHighway));
	}

	[Fact]
	public void AHeldSustainPaysItsBaseScoreAndAPlaysScoreIsKeptThenShownAndFlashedWhenPassedButNotABots()
	{
		// Green with a one-beat sustain at 2.0 s, red at 3.0 s, yellow at 3.5 s; the song ends at 4.5 s.
		string chart = Short.Replace("768 = N 0 0\n  960 = N 1 0\n  1152 = N 2 0", "768 = N 0 192\n  1152 = N 1 0\n  1344 = N 2 0");
		string green = "1.95 button 0 0 down\n2.01 button 0 5 down\n2.05 button 0 5 up\n2.60 button 0 0 up\n";
		string all = green + "2.95 button 0 1 down\n3.01 button 0 5 down\n3.05 button 0 5 up\n3.10 button 0 1 up\n" +
			"3.45 button 0 2 down\n3.51 button 0 5 down\n3.55 button 0 5 up\n3.60 button 0 2 up";
		// This starts again in the same data folder, so the score kept by the last run is read.
		// Only the profile is rewritten.
		void Again(string input, string profile)
		{
			File.WriteAllText(Path.Combine(Host.DataDir, "profiles", "player1.ini"), "[Profile]\nplayer_name = Ana\n" + profile);
			Host.SongFolder = "t";
			Host.Start("Gameplay", input);
			Host.SongFolder = null;
		}

		// The green note and its sustain held to the end: 50 and 25 points, kept at the song's end.
		Start(chart, green, songMs: 5000);
		Host.Run(5f);
		// 75 is 50 for the note plus 25 for the sustain held through 2.5 s.
		Assert.Equal(75, Player.TotalScore);
		// No score is kept yet, so the label is empty.
		Assert.Contains("HUD/High Score/Label: \"\"", Screen());
		// The bot plays all three notes: its 175 is not kept.
		Again("", "bot = 1\n");
		Host.Run(5f);
		// 175 is three notes at 50 plus the 25 sustain.
		Assert.Equal(175, Player.TotalScore);
		// A new start shows the kept 75, flashes it when red passes it, and keeps the 175.
		Again(all, "");
		// At 2.9 s the red note at 3.0 s is not yet hit.
		Host.Run(2.9f, false);
		Assert.Contains("HUD/High Score/Label: \"High Score: 75\"", Screen());
		// By 3.2 s the red note has brought the score to 125, past 75.
		Host.Run(0.3f, false);
		Assert.DoesNotContain("HUD/High Score", Screen());
		// This run's 175 is kept and shown on the next start.
		Host.Run(2f);
		Again("", "");
		Host.Run(0.1f);
		Assert.Contains("HUD/High Score/Label: \"High Score: 175\"", Screen());
	}

	static string[] Player_Masks(Modifier modifiers)
	{
		// The bot profile is used, so every note counts as hit.
		RunShort(modifiers);
		return Player.Notes.Select(n => n.FretMask.ToString()).ToArray();
	}

	[Fact]
	public void SongAudioFollowsTheSongHoldsOnPauseMutesOnMissAndBendsWithTheWhammy()
	{
		Start(Song, Play);
		Host.Run(5f);
		string screen = Screen();
		// 4.983 is 5 s less the first frame (1/60 s) before the song starts.
		Assert.Contains("Audio: song.wav at 4.983 s, volume 1.00, pitch 1.00", screen);
		// The whammy held from 4.8 to 5.3 s bends the guitar stem only.
		Assert.Contains("Audio: guitar.wav at 5.239 s, volume 1.00, pitch 0.94", screen);

		Start(Song, Play);
		Host.Run(8.3f);
		// After the miss at 8.0 s, mute_on_miss drops the guitar to 0.25.
		Assert.Contains("Audio: guitar.wav at 8.539 s, volume 0.25", Screen());

		Start(Song, "");
		Frames(3f);
		BassAudioManager.Instance.SavePausePosition();
		BassAudioManager.Instance.PauseStems();
		double paused = BassAudioManager.Instance.GetPlaybackPosition();
		Frames(1f);
		// Sixty frames while paused leave the position where it was, to 3 places.
		Assert.Equal(paused, BassAudioManager.Instance.GetPlaybackPosition(), 3);
		Assert.Equal((float)paused, GameManager.Instance.SongTime, 3);
		BassAudioManager.Instance.ResumeStems();
		Frames(1f);
		// Once resumed, 60 frames move the position 1 s on, to 2 places.
		Assert.Equal(paused + 1, BassAudioManager.Instance.GetPlaybackPosition(), 2);
		// A fade-out taken back by a fade-in plays on; a fade-out to its end stops.
		BassAudioManager.Instance.StopPlayback();
		Frames(0.5f);
		BassAudioManager.Instance.FadeInStems();
		Frames(2.5f);
		Assert.True(BassAudioManager.Instance.IsPlaying);
		BassAudioManager.Instance.StopPlayback();
		Frames(1.5f);
		Assert.False(BassAudioManager.Instance.IsPlaying);
		Screen();

		// At 99 % the song plays (through a tempo stream); two players on lead guitar bend it by one whammy effect.
		Start(Song, "", settings: "song_speed = 99\n");
		Host.Run(1f);
		// (1 − 1/60) × 0.99 ≈ 0.973 s of song plays in 1 s.
		Assert.Contains("Audio: song.wav at 0.97", Screen());
		// The same data folder gets a second profile, and the settings are rewritten to 100 %.
		File.WriteAllText(Path.Combine(Host.DataDir, "profiles", "player2.ini"), "[Profile]\nplayer_name = Bo\n");
		File.WriteAllText(Path.Combine(Host.DataDir, "settings.ini"), "[Settings]\nsong_speed = 100\n");
		Host.SongFolder = "t";
		// Replace matches do not overlap, so only the device field changes: "button 0 0 down"
		// becomes "button 1 0 down".
		Host.Start("Gameplay", Play + Play.Replace(" 0 ", " 1 "));
		Host.SongFolder = null;
		Host.Run(5f);
		// The pitch is the same as with one player: the two whammies do not stack.
		Assert.Contains("Audio: guitar.wav at 5.239 s, volume 1.00, pitch 0.94", Screen());
	}

	[Fact]
	public void MissesAndOverstrumsFailTheSongUnlessNoFail()
	{
		// These are strums with no fret from 2.1 to 7.9 s, every 0.2 s, so all of them are
		// overstrums.
		Start(Song, Overstrums);
		Host.Run(9f);
		string screen = Screen();
		Assert.True(GlobalVariables.Instance.SongFailed);
		Assert.Equal("Song Failed", Text("Canvas/Results/Title"));
		Assert.Contains("gh3_sudden_death", screen);
		// A failed song stops the audio.
		Assert.DoesNotContain("Audio:", screen);

		Start(Song, Overstrums, settings: "no_fail = 1\n");
		Host.Run(9f);
		Assert.False(GlobalVariables.Instance.SongFailed);
		Assert.DoesNotContain("Rock Meter", Screen());
	}

	[Fact]
	public void TheNeckPlaysOpenAndSustainedNotesOnEveryLaneMirrorsShowsAndStopsAllFiveAndNotesFollowANewWindow()
	{
		// An open note at 2.0 s, a green sustain of eight beats at 2.5 s, a green note at 7.0 s.
		Start(Short.Replace("768 = N 0 0\n  960 = N 1 0\n  1152 = N 2 0", "768 = N 7 0\n  960 = N 0 1536\n  2688 = N 0 0"), "");
		// At 1 s no note has reached the frets, so the calls below drive the neck directly.
		Host.Run(1f, false);
		var neck = Player.GetComponent<NeckController>();
		Note open = Player.Notes[0], sustain = Player.Notes[1], green = Player.Notes[2];
		GameObject Neck(string path) => Player.transform.Find("Neck/" + path).gameObject;
		bool Playing(string path) => Neck(path).activeSelf && Neck(path).GetComponent<ParticleSystem>().isPlaying;
		Animator flash = Neck("Open Hit/Flash 1").GetComponent<Animator>();
		// An open note's state strikes all five frets; a sustain's lights its particles, also as a special note.
		neck.OnNoteStateChanged(open, false, false);
		Engine.Frame();
		// An open note raises every fret base.
		Assert.All(neck.FretAnimators, f => Assert.True(f.transform.Find("Base").localPosition.y > 0f));
		neck.OnNoteStateChanged(sustain, false, false);
		Assert.True(Playing("Sustain Particles 1"));
		neck.OnSpecialNoteStateChanged(sustain, false, false);
		Assert.True(Playing("Sustain Particles 1"));
		// Stopping the lanes stops the open hit; a special open note plays it again.
		neck.ActivateLanes();
		// Both the open flash and every fret's sustain stop.
		Assert.False(flash.IsPlaying || neck.FretAnimators.Any(f => f.IsSustaining));
		neck.OnSpecialNoteStateChanged(open, true, false);
		Assert.True(flash.IsPlaying);
		// Mirrored, green is the right lane (its note particles too); mirrored back, the left.
		neck.MirrorLowLanes();
		Assert.Equal(1f, Neck("Fret 1").transform.localPosition.x);
		neck.HandleNoteEvent(green, false, false);
		Assert.True(Playing("Note Particles 5") && !Playing("Note Particles 1"));
		neck.MirrorHighLanes();
		Assert.Equal(-1f, Neck("Fret 1").transform.localPosition.x);
		// Shown again after hidden: every fret and head, and the open hit.
		neck.HideAllNotes();
		neck.ShowLanes();
		neck.ClearPendingNotes();
		Assert.True(Neck("Fret 1").activeSelf && Neck("Head 1").activeSelf);
		neck.HandleNoteEvent(open, false, false);
		Assert.True(flash.IsPlaying);
		// At twice the speed, the open note (1.0 s ahead) is twice as far up the highway.
		Player.GetComponent<GuitarNoteRenderer>().SetWindow(-1f, 14f, 0f, 14f);
		Engine.Frame();
		Assert.InRange(Player.GetComponentsInChildren<NoteDisplay>().Max(n => n.transform.localPosition.z), 13f, 14f);
		Screen();
	}
}
