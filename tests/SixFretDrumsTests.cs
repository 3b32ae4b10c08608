using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Six-fret and drums play in the Gameplay scene as the program runs it: a song folder, a profile and an input script.</summary>
public class SixFretDrumsTests
{
	/// <summary>
	/// With 192 ticks per beat and B 120000 (120 BPM), a beat lasts 0.5 s. Tick 768 is 4 beats =
	/// 2.0 s and 960 is 2.5 s. Every time in the comments below follows from this.
	/// </summary>
	const string Tempo = "[Song]\n{\n  Resolution = 192\n}\n[SyncTrack]\n{\n  0 = TS 4\n  0 = B 120000\n}\n";

	static readonly List<string> Log = new List<string>();

	/// <summary>A data folder with song "s" (the chart, a stem of the instrument and a backing stem), player 1's profile and settings; the Gameplay scene started on it.</summary>
	static void Start(string chart, string profile, string input, string stem, string colors = "")
	{
		var data = new GameData()
			.File("profiles/colors/test.ini", "[Colors]\n" + colors)
			.File("songs/s/notes.chart", chart)
			.File("songs/s/song.ini", "[song]\nname = Test Song\n")
			.File("profiles/player1.ini", "[Profile]\nplayer_name = Ana\n" + profile)
			.File("settings.ini", "[Settings]\nsong_speed = 100\n");
		data.Wav("songs/s/" + stem + ".wav", 10);
		data.Wav("songs/s/song.wav", 10);
		// The log is cleared and hooked before the start, so Screen sees only this run's lines.
		Log.Clear();
		Debug.Logged = Log.Add;
		// The song folder is set only around this Host.Start and cleared right after it.
		Host.SongFolder = "s";
		Host.Start("Gameplay", input);
		Host.SongFolder = null;
	}

	/// <summary>The screen print, once the run has logged no exception.</summary>
	static string Screen()
	{
		Assert.DoesNotContain(Log, line => line.StartsWith("Exception:"));
		return Host.Screen();
	}

	static BasePlayer Player => GameManager.Instance.Players.Single();

	// Six-fret, 120 BPM: B1, W1, a B2+W2 chord, a B3 HOPO (3.167 s), an open note, a W3 sustain (4.0-5.0 s), a B1 tap (5.25 s),
	// B2 and W1 in two star power phrases, W2, B3 and B1; the song ends at 8.5 s.
	const string SixFret = Tempo + @"[Events]
{
  3264 = E ""end""
}
[ExpertGHLGuitar]
{
  768 = N 3 0
  960 = N 0 0
  1152 = N 4 0
  1152 = N 1 0
  1216 = N 8 0
  1344 = N 7 0
  1536 = N 2 384
  2016 = N 3 0
  2016 = N 6 0
  2112 = S 2 96
  2112 = N 4 0
  2304 = S 2 96
  2304 = N 0 0
  2496 = N 1 0
  2688 = N 8 0
  2880 = N 3 0
}";

	// Frets are buttons 0-2 (black) and 3, 4, 24 (white), strum 5, star power 6, whammy axis 17. Every note is played but the B3
	// at 7.0 s: the chord, the hammer-on, an open strum (no fret), the sustain held with whammy, the tap without a strum;
	// star power at 6.3 s; B1 held at the end.
	const string SixFretPlay = @"
1.95 button 0 0 down
2.01 button 0 5 down
2.05 button 0 5 up
2.20 button 0 0 up
2.45 button 0 3 down
2.51 button 0 5 down
2.55 button 0 5 up
2.70 button 0 3 up
2.95 button 0 1 down
2.95 button 0 4 down
3.01 button 0 5 down
3.05 button 0 5 up
3.10 button 0 1 up
3.10 button 0 4 up
3.15 button 0 2 down
3.30 button 0 2 up
3.51 button 0 5 down
3.55 button 0 5 up
3.95 button 0 24 down
4.01 button 0 5 down
4.05 button 0 5 up
4.30 axis 0 17 1
4.70 axis 0 17 0
4.98 button 0 24 up
5.24 button 0 0 down
5.40 button 0 0 up
5.45 button 0 1 down
5.51 button 0 5 down
5.55 button 0 5 up
5.70 button 0 1 up
5.95 button 0 3 down
6.01 button 0 5 down
6.05 button 0 5 up
6.20 button 0 3 up
6.30 button 0 6 down
6.35 button 0 6 up
6.45 button 0 4 down
6.51 button 0 5 down
6.55 button 0 5 up
6.70 button 0 4 up
7.45 button 0 0 down
7.51 button 0 5 down
7.55 button 0 5 up";

	/// <summary>
	/// Each six-fret colour gets its own red channel (#10, #30, #40, #60 read as 16, 48, 64, 96),
	/// so Heads can tell which colour key drew a head.
	/// </summary>
	const string SixFretColors = "six_fret_guitar_note_black_left = #100000\nsix_fret_guitar_note_black_right = #300000\nsix_fret_guitar_note_white_left = #400000\nsix_fret_guitar_note_white_right = #600000\n";

	/// <summary>The note heads on the highway, by their x position, with the red of their colour (the test palette's marker).</summary>
	static string Heads() => string.Join(", ", Player.GetComponentsInChildren<NoteDisplay>().Where(n => n.gameObject.activeSelf)
		.OrderBy(n => n.transform.position.x).Select(n => $"{n.Head.sprite.name} {n.transform.localPosition.x:0.00} {n.Head.color.r * 255:0}"));

	[Fact]
	public void SixFretPlayHitsFretsChordHopoOpenSustainTapMissesOneAndUsesStarPower()
	{
		Start(SixFret, "instrument = 5\ncontroller_type = 1\ncolor_profile = test\n", SixFretPlay, "guitar", SixFretColors);
		Host.Run(2.6f, false);
		// At 2.6 s the hopo head reads 48 (black right) and the W2 head reads 96 (white right).
		// The other two read 255.
		Assert.Equal("six fret note 0.00 255, six fret open 0.00 255, six fret hopo 0.75 48, six fret note 0.75 96", Heads());
		Host.Run(5f, false);
		var notes = Player.Notes;
		// Masks are black 1, 2, 4, white 8, 16, 32, and open 64. The B2+W2 chord is 2 + 16 = 18.
		Assert.Equal("1 8 18 4 64 32 1 2 8 16 4 1", string.Join(" ", notes.Select(n => n.FretMask)));
		Assert.True(notes[2].IsChord && notes[2].WasHit);
		Assert.True(notes[3].IsHopo() && notes[3].WasHit);
		Assert.True(notes[4].WasHit && notes[5].IsSustainComplete);
		Assert.True(notes[6].IsTap && notes[6].WasHit);
		// notes[10] is the B3 at tick 2688 = 7.0 s, the one note the script leaves out.
		Assert.True(notes[10].WasMissed && !notes[10].WasHit);
		Assert.Equal(11, Player.NotesHit);
		// The miss splits the streak: notes 0-9 make 10, and one hit follows.
		Assert.Equal(10, Player.MaxCombo);
		Assert.True(Player.StarPowerActive);
		Assert.Equal(850, Player.TotalScore);
		string screen = Screen();
		Assert.Contains("Player 1/Neck/Fret 1/Black: sprite six fret pressed", screen);
		Assert.Contains("Player 1/Neck/Fret 1/White: sprite six fret at", screen);
		Assert.Matches("Player 1/Overlay/Combo/Multiplier: sprite x2 at .* RGBA\\(0.000, 1.000, 1.000, 1.000\\)", screen);
		Assert.Matches("HUD/Score/x100: sprite 8 .*\nHUD/Score/x10: sprite 5 .*\nHUD/Score/x1: sprite 0 ", screen);
	}

	[Fact]
	public void SixFretLeftyFlipSwapsTheRowsKeepsTheColoursAndMirrorsTheLanesAndTheBotHitsEveryNote()
	{
		Start(SixFret, "instrument = 5\ncontroller_type = 1\ncolor_profile = test\nlefty_flip = 1\nbot = 1\n", "", "guitar", SixFretColors);
		Host.Run(2.6f, false);
		// Lefty swaps black and white of the same fret (1↔8, 2↔16, 4↔32). So the chord 18 stays 18
		// and the open 64 is unchanged.
		Assert.Equal("8 1 18 32 64 4 8 16 1 2 32 8", string.Join(" ", Player.Notes.Select(n => n.FretMask)));
		Assert.Equal("six fret hopo -0.75 48, six fret note -0.75 96, six fret note 0.00 255, six fret open 0.00 255", Heads());
		// With the rows swapped, the first fret animator is Fret 3.
		Assert.Equal("Fret 3", ((GHLNeckController)Player.GetComponent<BaseNeckController>()).FretAnimators[0].name);
		Host.Run(6.5f, false);
		Assert.Equal(12, Player.NotesHit);
		Assert.Contains("Canvas/Results/Stats: \"Ana: score 850, notes 12/12, best streak 12, stars 3\"", Screen());
	}

	// Drums, 120 BPM: kick + red, yellow cymbal, yellow tom, blue accent, red ghost, green cymbal + double kick, red and blue
	// (two star power phrases), a blue roll (4.5-5.0 s), a fill (6.0-6.5 s) ended by a green tom, a disco flip (7.0-7.5 s:
	// red, yellow cymbal), a red flam (7.5 s), kick + green cymbal (8.0 s); the song ends at 9.0 s.
	const string Drums = Tempo + @"[Events]
{
  3456 = E ""end""
}
[ExpertDrums]
{
  768 = N 0 0
  768 = N 1 0
  864 = N 2 0
  864 = N 66 0
  960 = N 2 0
  1056 = N 3 0
  1056 = N 36 0
  1152 = N 1 0
  1152 = N 40 0
  1248 = N 4 0
  1248 = N 68 0
  1248 = N 32 0
  1344 = S 2 96
  1344 = N 1 0
  1536 = S 2 96
  1536 = N 3 0
  1728 = S 65 192
  1728 = N 3 0
  1776 = N 3 0
  1824 = N 3 0
  1872 = N 3 0
  1920 = N 3 0
  2304 = S 64 192
  2496 = N 4 0
  2688 = E mix_3_drums0d
  2688 = N 1 0
  2784 = N 2 0
  2784 = N 66 0
  2880 = E mix_3_drums0
  2880 = N 1 0
  2880 = N 109 0
  3072 = N 0 0
  3072 = N 4 0
  3072 = N 68 0
}";

	// Pads are buttons 1 (red), 2 (yellow), 3 (blue), 0 (green), cymbals 37-39, kick 4 or 24; a pad's velocity is the axis of
	// its id. A snare (velocity 76) and a kick before the first note; every note but two of the roll's, a stray yellow at 5.8 s;
	// the disco flip's red on the yellow cymbal and its yellow cymbal on red; the flam with red and yellow.
	const string DrumsPlay = @"
1.00 axis 0 1 0.8
1.00 button 0 1 down
1.05 button 0 1 up
1.20 button 0 4 down
1.25 button 0 4 up
2.00 button 0 4 down
2.00 button 0 1 down
2.05 button 0 4 up
2.05 button 0 1 up
2.25 button 0 37 down
2.30 button 0 37 up
2.50 button 0 2 down
2.55 button 0 2 up
2.75 axis 0 3 1
2.75 button 0 3 down
2.80 button 0 3 up
3.00 axis 0 1 0.6
3.00 button 0 1 down
3.05 button 0 1 up
3.25 button 0 39 down
3.25 button 0 24 down
3.30 button 0 39 up
3.30 button 0 24 up
3.50 axis 0 1 1
3.50 button 0 1 down
3.55 button 0 1 up
4.00 button 0 3 down
4.05 button 0 3 up
4.50 button 0 3 down
4.55 button 0 3 up
4.75 button 0 3 down
4.80 button 0 3 up
5.00 button 0 3 down
5.05 button 0 3 up
5.80 button 0 2 down
5.85 button 0 2 up
6.50 button 0 0 down
6.55 button 0 0 up
7.00 button 0 37 down
7.05 button 0 37 up
7.25 button 0 1 down
7.30 button 0 1 up
7.50 button 0 1 down
7.50 button 0 2 down
7.55 button 0 1 up
7.55 button 0 2 up
8.00 button 0 4 down
8.00 button 0 39 down";

	[Fact]
	public void DrumsPlayHitsPadsCymbalsKicksRollFlamAndDiscoFlipOverhitsOnceAndTheFillActivatesStarPower()
	{
		Start(Drums, "instrument = 10\ncontroller_type = 2\nmodifiers = 1\n", DrumsPlay, "drums");
		// The run stops 0.02 s after the stray yellow at 5.8 s: pad 2 is still lit, and red's pad
		// 1 is not.
		Host.Run(5.82f, false);
		string screen = Screen();
		Assert.Contains("Player 1/Neck/Pad 2/Light: sprite pad 2 hit", screen);
		Assert.DoesNotContain("Pad 1/Light", screen);
		Host.Run(2.21f, false);
		var notes = Player.Notes;
		// Drum masks are red 1, yellow 2, blue 4, green 8, yellow cymbal 16, green cymbal 64 and
		// kick 128. Inside the disco flip, red reads 16 and the yellow cymbal reads 1. The red
		// flam adds yellow (1, then 2).
		Assert.Equal("128 1 16 2 4 1 64 128 1 4 4 4 4 4 4 8 16 1 1 2 128 64", string.Join(" ", notes.Select(n => n.FretMask)));
		// All 22 count as hit, even the roll notes at 4.625 and 4.875 s that the script skips. The
		// roll spans ticks 1728-1920 with a note every 48 ticks = 0.125 s.
		Assert.All(notes, n => Assert.True(n.WasHit));
		Assert.Equal(22, Player.NotesHit);
		// The one overstrum is the stray yellow at 5.8 s.
		Assert.Equal(1, Player.Overstrums);
		Assert.Equal(15, Player.MaxCombo);
		Assert.Equal(2, Player.StarPowersHitCount);
		Assert.True(Player.StarPowerActive);
		Assert.Equal(1880, Player.TotalScore);
		screen = Screen();
		Assert.Contains("HUD/Streak/x1: sprite 7 ", screen);
		Assert.Matches("Player 1/Overlay/Combo/Multiplier: sprite x2 at .* RGBA\\(0.000, 1.000, 1.000, 1.000\\)", screen);
		Assert.Contains("Player 1/Neck/Pad 4/Light: sprite pad 4 hit", screen);
		Assert.Contains("Player 1/Neck/Kick Hit/Flash 1: sprite kick hit 1", screen);
		// The snare and the kick before the first note sound as samples. The two sp_awarded are
		// the two star power phrases.
		Assert.Contains("Sounds played: Snare 2 1, Kick 2 1, sp_awarded, sp_awarded", screen);
	}

	/// <summary>Input lines for pad hits "T B" or "T B V": button B pressed at T s for 0.05 s, with the axis of B at V first.</summary>
	static string Hits(params string[] hits) => string.Join("\n", hits.Select(h => h.Split(' ')).Select(h =>
		(h.Length > 2 ? $"{h[0]} axis 0 {h[1]} {h[2]}\n" : "") + $"{h[0]} button 0 {h[1]} down\n{(float.Parse(h[0], CultureInfo.InvariantCulture) + 0.05f).ToString("0.00", CultureInfo.InvariantCulture)} button 0 {h[1]} up"));

	/// <summary>
	/// This wraps raw note lines in an ExpertDrums section after the tempo, with no Events section.
	/// </summary>
	static string Pads(string chartNotes) => Tempo + "[ExpertDrums]\n{\n" + chartNotes + "}";

	[Fact]
	public void AccentsAndGhostsScoreDoubleOnlyWhenHitAtTheirVelocity()
	{
		// Blue accents at 2.0 and 2.5 s, red ghosts at 3.0 and 3.5 s; each hit hard (axis 1: velocity 127) or soft (0.6: 25).
		string chart = Pads("  768 = N 3 0\n  768 = N 36 0\n  960 = N 3 0\n  960 = N 36 0\n  1152 = N 1 0\n  1152 = N 40 0\n  1344 = N 1 0\n  1344 = N 40 0\n");
		// "2.00 3 1" expands to axis 0 3 at 1, button 3 down at 2.00 and up at 2.05.
		string input = Hits("2.00 3 1", "2.50 3 0.6", "3.00 1 0.6", "3.50 1 1");
		string Dynamic(string profile, string notes = null, string hits = null)
		{
			Start(notes ?? chart, "instrument = 10\ncontroller_type = 2\n" + profile, hits ?? input, "drums");
			Host.Run(4f, false);
			Screen();
			return string.Join(" ", Player.Notes.Select(n => n.IsDynamicHit ? "D" : n.WasHit ? "h" : "-")) + " " + Player.TotalScore;
		}

		// The hard accent and the soft ghost double: 100 + 50 + 100 + 50 = 300, against 4 × 50 =
		// 200 with dynamics off.
		Assert.Equal("D h D h 300", Dynamic(""));
		var stats = Player.BuildPlayerStats(GameManager.Instance.Chart.Sections);
		Assert.Equal((1, 2, 1, 2), (stats.accentNotes, stats.accentNotesTotal, stats.ghostNotes, stats.ghostNotesTotal));
		// With the threshold at 20, the soft hit's velocity 25 counts as an accent and no longer
		// as a ghost.
		Assert.Equal("D D h h 300", Dynamic("velocity_threshold = 20\n"));
		Assert.Equal("h h h h 200", Dynamic("dynamics_mode = -1\n"));
		// Dynamics required (the force-strum modifier on drums): a hit at the wrong velocity does not count.
		Assert.Equal("D - D - 200", Dynamic("modifiers = " + (int)StrikeCore.Modifier.ForceStrum + "\n"));
		// Non-pro drums: green cymbal accents (2.0 and 2.5 s) hit hard, on the cymbal and on the green pad.
		Assert.Equal("D D 200", Dynamic("instrument = 9\n", Pads("  768 = N 4 0\n  768 = N 68 0\n  768 = N 37 0\n  960 = N 4 0\n  960 = N 68 0\n  960 = N 37 0\n"),
			Hits("2.00 39 1", "2.50 0 1")));
	}

	[Fact]
	public void TheBotHitsAnAccentedKickAtItsVelocityAndABlueTomFlamAddsGreen()
	{
		// An accented kick at 2.0 s, a blue tom flam at 2.5 s.
		Start(Pads("  768 = N 0 0\n  768 = N 33 0\n  960 = N 3 0\n  960 = N 109 0\n"), "instrument = 10\ncontroller_type = 2\nbot = 1\n", "", "drums");
		Host.Run(3f, false);
		Screen();
		// The flam on blue adds green (8) after it, so two chart notes become three.
		Assert.Equal("128 4 8", string.Join(" ", Player.Notes.Select(n => n.FretMask)));
		Assert.True(Player.Notes[0].IsDynamicHit && Player.Notes[2].WasHit);
	}

	[Fact]
	public void AFillActivatesStarPowerOnlyWithHalfABarAndWhenItStartsLateEnough()
	{
		// Fills at 1.0, 2.5 and 3.5 s, ended by green toms at 1.5, 3.0 and 4.0 s; star power phrases end at 2.0 and 2.25 s,
		// a quarter bar each: the bar is half full 0.25 s before the second fill, too soon for it (and the first fill is past).
		Start(Pads("  384 = S 64 192\n  576 = N 4 0\n  768 = S 2 96\n  768 = N 1 0\n  864 = S 2 96\n  864 = N 1 0\n" +
			"  960 = S 64 192\n  1152 = N 4 0\n  1344 = S 64 192\n  1536 = N 4 0\n  1728 = N 1 0\n"), "instrument = 10\ncontroller_type = 2\n",
			Hits("1.50 0", "2.00 1", "2.25 1", "3.00 0", "4.00 0", "4.50 1"), "drums");
		Host.Run(1.6f, false);
		var notes = Player.Notes;
		Assert.True(notes[0].IsDrumActivation && notes[0].WasHit && !Player.StarPowerActive);
		Host.Run(1.5f, false);
		// Notes 0, 3 and 4 are the green toms ending the fills at 1.5, 3.0 and 4.0 s. Note 0 is
		// marked at 1.6 s with star power still off, and the mark is gone by 3.1 s. Only the third
		// fill's end activates.
		Assert.Equal("False False True", string.Join(" ", new[] { 0, 3, 4 }.Select(i => notes[i].IsDrumActivation)));
		Assert.True(notes[3].WasHit && !Player.StarPowerActive);
		Host.Run(1f, false);
		Assert.True(notes[4].WasHit && Player.StarPowerActive);
		Assert.Contains("Player 1/Star Power Glow: sprite star power neck", Screen());
	}

	[Fact]
	public void TheDiscoFlipSwapsRedAndTheYellowCymbalInsideItsMarkersOnProDrumsOnly()
	{
		// Red (2.0 s) and the yellow cymbal (2.5 s) inside the expert disco flip, red after it (3.0 s).
		string chart = Tempo.Replace("[SyncTrack]", "[ExpertDrums]\n{\n  768 = E mix_3_drums0d\n  768 = N 1 0\n  960 = N 2 0\n  960 = N 66 0\n" +
			"  1152 = E mix_3_drums0\n  1152 = N 1 0\n}\n[SyncTrack]");
		// On pro drums the markers span ticks 768-1152 (2.0-3.0 s). Inside them red becomes the
		// yellow cymbal (16) and the yellow cymbal becomes red (1), so button 37 hits the first
		// and button 1 the second. At 3.0 s the flip has ended.
		Start(chart, "instrument = 10\ncontroller_type = 2\n", Hits("2.00 37", "2.50 1", "3.00 1"), "drums");
		Host.Run(3.5f, false);
		Assert.Equal("16 1 1", string.Join(" ", Player.Notes.Select(n => n.FretMask)));
		Assert.Equal((3, 0), (Player.NotesHit, Player.Overstrums));
		Screen();

		// Instrument 9 ignores the flip: the notes read 1 2 1, and plain red and yellow hit them.
		Start(chart, "instrument = 9\ncontroller_type = 2\n", Hits("2.00 1", "2.50 2", "3.00 1"), "drums");
		Host.Run(3.5f, false);
		Assert.Equal("1 2 1", string.Join(" ", Player.Notes.Select(n => n.FretMask)));
		Assert.Equal(3, Player.NotesHit);
		Screen();
	}

	[Fact]
	public void FreestyleSamplesSoundByVelocityBeforeTheFirstNoteAndInTheCodaFillButNotBetweenNotes()
	{
		// Red at 2.0 s, the coda's fill from 2.5 to 3.5 s, red at 4.0 s. Hits: a soft and a hard snare, a hi-hat with no velocity
		// (full) and a kick before the first note, red on the note, yellow between the notes (an overhit), blue in the coda.
		Start(Tempo + "[Events]\n{\n  960 = E \"coda\"\n}\n" + Pads("  768 = N 1 0\n  960 = S 64 384\n  1536 = N 1 0\n"), "instrument = 10\ncontroller_type = 2\n",
			Hits("1.00 1 0.6", "1.20 1 1", "1.40 37", "1.60 4", "2.00 1", "2.25 2", "3.00 3", "4.00 1"), "drums");
		Host.Run(3.05f, false);
		string screen = Screen();
		// Hits sound samples only before the first note (2.0 s) and inside the coda fill (2.5-3.5
		// s). The snare at axis 0.6 plays level 1 and at 1 plays level 2, and the hi-hat with no
		// axis plays level 2. The yellow at 2.25 s sounds nothing.
		Assert.Contains("Sounds played: Snare 1 1, Snare 2 1, Hihat 2 1, Kick 2 1, Tom2 2 1", screen);
		Assert.Matches("Audio: drums.wav at [0-9.]+ s, volume 0.15", screen);
		Host.Run(1.5f, false);
		Assert.Equal((2, 1), (Player.NotesHit, Player.Overstrums));
		// The trailing newline shows that nothing sounded after Tom2, including the red on the
		// note at 4.0 s.
		Assert.Contains("Sounds played: Snare 1 1, Snare 2 1, Hihat 2 1, Kick 2 1, Tom2 2 1\n", Screen());

		// A game whose Tom2 folder has no samples: the kit loads, and Tom2 sounds nothing.
		Start(Tempo + "[Events]\n{\n  960 = E \"coda\"\n}\n" + Pads("  768 = N 1 0\n  960 = S 64 384\n  1536 = N 1 0\n"), "instrument = 10\ncontroller_type = 2\n",
			Hits("1.00 1 0.6", "1.20 1 1", "1.40 37", "1.60 4", "2.00 1", "2.25 2", "3.00 3", "4.00 1"), "drums");
		// Everything under Application.dataPath except paths containing "Tom2 " is copied into a
		// fresh temp folder. dataPath then points there before the stems reload.
		string kit = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "kit-" + System.Guid.NewGuid().ToString("N"))).FullName;
		foreach (string file in Directory.GetFiles(Application.dataPath, "*", SearchOption.AllDirectories).Where(file => !file.Contains("Tom2 ")))
			File.Copy(file, Directory.CreateDirectory(Path.GetDirectoryName(kit + file.Substring(Application.dataPath.Length))).FullName + "/" + Path.GetFileName(file));
		Application.dataPath = kit;
		BassAudioManager.Instance.ReloadStems();
		Host.Run(3.05f);
		Assert.Contains("Sounds played: Snare 1 1, Snare 2 1, Hihat 2 1, Kick 2 1\n", Screen());
	}

	[Fact]
	public void AFiveLaneChartPlaysOnProPadsAndFourLanePadsAlsoByTheDigitalButtons()
	{
		// Five-lane pads: green, orange, yellow, blue, red, orange + green.
		string chart = Pads("  768 = N 5 0\n  960 = N 4 0\n  1152 = N 2 0\n  1344 = N 3 0\n  1536 = N 1 0\n  1728 = N 4 0\n  1728 = N 5 0\n");
		Start(chart, "instrument = 10\ncontroller_type = 2\n", Hits("2.00 0", "2.50 39", "3.00 37", "3.50 3", "4.00 1", "4.50 39", "4.50 3"), "drums");
		Host.Run(5f, false);
		// On the orange + green chord, green lands on blue (4), so it is hit with button 3.
		Assert.Equal("8 64 16 4 1 64 4", string.Join(" ", Player.Notes.Select(n => n.FretMask)));
		Assert.Equal(7, Player.NotesHit);
		Screen();

		// Four-lane drums on a gamepad: cymbals are the pads of their colour; the buttons are held, a press is a hit.
		Start(chart, "instrument = 9\ncontroller_type = 2\ngamepad_mode = 1\n",
			"1.95 button 0 0 down\n2.20 button 0 0 up\n2.45 button 0 0 down\n2.70 button 0 0 up\n2.95 button 0 2 down\n3.20 button 0 2 up\n" +
			"3.45 button 0 3 down\n3.70 button 0 3 up\n3.95 button 0 1 down\n4.20 button 0 1 up\n4.45 button 0 0 down\n4.45 button 0 3 down", "drums");
		Host.Run(5f, false);
		// On four-lane, orange and green both read green (8) and yellow reads the yellow tom (2).
		Assert.Equal("8 8 2 4 1 8 4", string.Join(" ", Player.Notes.Select(n => n.FretMask)));
		Assert.Equal(7, Player.NotesHit);
		Screen();
	}

	[Fact]
	public void LeftyPadsLightForChordsALongNoteStaysOnTheHighwayAStruckPadSettlesWhereItStandsAndTheSixFretHeadsRotate()
	{
		// A red note of two beats at 2.0 s and a yellow at 2.25 s; red and yellow struck together at 1.0 s. The pads' neck stands 1 up,
		// the first pad's face 0.1 right.
		Start(Pads("  768 = N 1 384\n  864 = N 2 0\n"), "instrument = 10\ncontroller_type = 2\nlefty_flip = 1\n", "1.00 button 0 1 down\n1.00 button 0 2 down", "drums");
		// With the neck at y 1, a settled pad face should read y 1, and the face's x 0.1 should
		// survive the wobble.
		GameManager.Instance.DrumsPrefab.transform.Find("Neck").localPosition = new Vector3(0f, 1f, 0f);
		GameManager.Instance.DrumsPrefab.transform.Find("Neck/Pad 1/Base").localPosition = new Vector3(0.1f, 0f, 0f);
		// Lefty, both struck pads light, and a note event of both lights their flipped lanes (yellow, blue).
		Host.Run(1.02f, false);
		Assert.All(new[] { "Pad 1/Light: ", "Pad 2/Light: " }, light => Assert.Contains(light, Screen()));
		var neck = Player.GetComponent<DrumsNeckController>();
		neck.HandleNoteEvent(new Note(0f, 0f, 3, default, default, 0, 0), false, false);
		Assert.True(Player.transform.Find("Neck/Note Particles 3").GetComponent<ParticleSystem>().isPlaying);
		// A struck pad wobbles a little and settles where it stands.
		var pad = (Fret_Animator)neck.FretAnimators[0];
		pad.Hit(false, false);
		for (int i = 0; i < 60; i++)
		{
			Engine.Frame();
			// While it wobbles, the pad may sit up to 0.05 below and 0.1 above the neck's y 1.
			Assert.InRange(pad.BaseRenderer.transform.position.y, 0.95f, 1.1f);
		}
		Assert.Equal(0.1f, pad.BaseRenderer.transform.localPosition.x);
		Assert.Equal(1f, pad.BaseRenderer.transform.position.y, 3);
		// At 2.62 s the long red note is still on the highway, though the yellow after it has gone by.
		Host.Run(0.6f, false);
		// The red lasts 384 ticks = 1 s (2.0-3.0 s), so it is still drawn after the yellow at 2.25
		// s has passed.
		Assert.Contains("Player 1/Drum Note(Clone): ", Screen());

		// Six-fret heads rotated down swap as the outer lanes do.
		Start(SixFret, "instrument = 5\ncontroller_type = 1\n", "", "guitar");
		Host.Run(0.1f, false);
		var heads = Player.GetComponent<GHLNeckController>().HeadAnimators.ToArray();
		Player.GetComponent<GHLNeckController>().RotateAnimatorsDown();
		// Rotating down reverses the first three heads and leaves the last two in place.
		Assert.Equal(new[] { heads[2], heads[1], heads[0], heads[3], heads[4] }, Player.GetComponent<GHLNeckController>().HeadAnimators);
	}
}
