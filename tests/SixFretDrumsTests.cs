using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Six-fret and drums play in the Gameplay scene as the program runs it: a song folder, a profile and an input script.</summary>
public class SixFretDrumsTests
{
	const string Tempo = "[Song]\n{\n  Resolution = 192\n}\n[SyncTrack]\n{\n  0 = TS 4\n  0 = B 120000\n}\n";

	static readonly List<string> Log = new List<string>();

	/// <summary>A data folder with song "s" (the chart, a stem of the instrument and a backing stem), player 1's profile and settings; the Gameplay scene started on it.</summary>
	static GameData Start(string chart, string profile, string input, string stem, string colors = "", int seconds = 10)
	{
		var data = new GameData()
			.File("profiles/colors/test.ini", "[Colors]\n" + colors)
			.File("songs/s/notes.chart", chart)
			.File("songs/s/song.ini", "[song]\nname = Test Song\n")
			.File("profiles/player1.ini", "[Profile]\nplayer_name = Ana\n" + profile)
			.File("settings.ini", "[Settings]\nsong_speed = 100\n");
		data.Wav("songs/s/" + stem + ".wav", seconds);
		data.Wav("songs/s/song.wav", seconds);
		Log.Clear();
		Debug.Logged = Log.Add;
		Host.SongFolder = "s";
		Host.Start("Gameplay", input);
		Host.SongFolder = null;
		return data;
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

	const string SixFretColors = "six_fret_guitar_note_black_left = #100000\nsix_fret_guitar_note_black_right = #300000\nsix_fret_guitar_note_white_left = #400000\nsix_fret_guitar_note_white_right = #600000\n";

	/// <summary>The note heads on the highway, by their x position, with the red of their colour (the test palette's marker).</summary>
	static string Heads() => string.Join(", ", Player.GetComponentsInChildren<NoteDisplay>().Where(n => n.gameObject.activeSelf)
		.OrderBy(n => n.transform.position.x).Select(n => $"{n.Head.sprite.name} {n.transform.localPosition.x:0.00} {n.Head.color.r * 255:0}"));

	[Fact]
	public void SixFretPlayHitsFretsChordHopoOpenSustainTapMissesOneAndUsesStarPower()
	{
		Start(SixFret, "instrument = 5\ncontroller_type = 1\ncolor_profile = test\n", SixFretPlay, "guitar", SixFretColors);
		Host.Run(2.6f, false);
		Assert.Equal("six fret note 0.00 255, six fret open 0.00 255, six fret hopo 0.75 48, six fret note 0.75 96", Heads());
		Host.Run(5f, false);
		var notes = Player.Notes;
		Assert.Equal("1 8 18 4 64 32 1 2 8 16 4 1", string.Join(" ", notes.Select(n => n.FretMask)));
		Assert.True(notes[2].IsChord && notes[2].WasHit);
		Assert.True(notes[3].IsHopo() && notes[3].WasHit);
		Assert.True(notes[4].WasHit && notes[5].IsSustainComplete);
		Assert.True(notes[6].IsTap && notes[6].WasHit);
		Assert.True(notes[10].WasMissed && !notes[10].WasHit);
		Assert.Equal(11, Player.NotesHit);
		Assert.Equal(10, Player.MaxCombo);
		Assert.True(Player.StarPowerActive);
		Assert.Equal(855, Player.TotalScore);
		string screen = Screen();
		Assert.Contains("Player 1/Neck/Fret 1/Black: sprite six fret pressed", screen);
		Assert.Contains("Player 1/Neck/Fret 1/White: sprite six fret at", screen);
		Assert.Contains("Player 1/Overlay/Combo/Multiplier: sprite x2 star power", screen);
		Assert.Matches("HUD/Score/x100: sprite 8 .*\nHUD/Score/x10: sprite 5 .*\nHUD/Score/x1: sprite 5 ", screen);
	}

	[Fact]
	public void SixFretLeftyFlipSwapsTheRowsKeepsTheColoursAndMirrorsTheLanesAndTheBotHitsEveryNote()
	{
		Start(SixFret, "instrument = 5\ncontroller_type = 1\ncolor_profile = test\nlefty_flip = 1\nbot = 1\n", "", "guitar", SixFretColors);
		Host.Run(2.6f, false);
		Assert.Equal("8 1 18 32 64 4 8 16 1 2 32 8", string.Join(" ", Player.Notes.Select(n => n.FretMask)));
		Assert.Equal("six fret hopo -0.75 48, six fret note -0.75 96, six fret note 0.00 255, six fret open 0.00 255", Heads());
		Assert.Equal("Fret 3", ((GHLNeckController)Player.GetComponent<BaseNeckController>()).FretAnimators[0].name);
		Host.Run(6.5f, false);
		Assert.Equal(12, Player.NotesHit);
		Assert.Contains("Canvas/Results/Stats: \"Ana: score 855, notes 12/12, best streak 12, stars 3\"", Screen());
	}
}
