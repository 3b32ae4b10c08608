/*
 * Loads the test charts through ChartFixture and checks, note by note, the ticks, fret masks,
 * flags and articulations given for five-fret, six-fret and drum charts, with and without
 * modifiers. Most assertions compare one space-joined string of masks, so one missing or extra
 * note shifts the whole string. The last test also reads the tempo map, sections, solo sections
 * and a song.ini straight through ChartData and SongEntry.
 */
using System.IO;
using System.Linq;
using StrikeCore;
using Xunit;
using Articulation = Articulations.ArticulationType;
using Flags = Note.NoteFlags;

public class ChartTests
{
	/// <summary>
	/// Joins the fret masks in note order, so "1 2 4" means three notes with bits 1, 2 and 4; a
	/// split chord shows as one number per note.
	/// </summary>
	static string Masks(ChartProcessor.LoadedTrack track) => string.Join(" ", track.Notes.Select(n => n.FretMask));

	[Fact]
	public void FiveFretChartLoadsChordsHoposTapsOpensSustainsStarPowerAndSolo()
	{
		var notes = ChartFixture.Load("five.chart", Instrument.Lead, ControllerType.FiveFret).Notes;

		// There are fifteen notes, and tick 1920 appears twice because that chord is held as notes
		// 13 and 14, with masks 1 and 2; the last assertions link them back together with chord
		// mask 3.
		Assert.Equal(new uint[] { 0, 192, 256, 320, 384, 576, 768, 960, 1152, 1344, 1440, 1536, 1728, 1920, 1920 }, notes.Select(n => n.Tick));
		// Each fret is one bit, and 64 is the open note (note 6). The chord at note 4 is kept as
		// one note with mask 3, its bits ORed.
		Assert.Equal("1 2 4 4 3 8 64 16 1 2 4 8 16 1 2", string.Join(" ", notes.Select(n => n.FretMask)));
		Assert.Equal(new[] { Articulation.Strum, Articulation.Strum, Articulation.Hopo, Articulation.Strum, Articulation.Strum, Articulation.Tap,
			Articulation.Strum, Articulation.Strum, Articulation.Hopo }, notes.Take(9).Select(n => n.Articulation));
		Assert.True(notes[4].IsChord);
		Assert.True(notes[8].IsForcedHopo && !notes[8].IsNaturalHopo && notes[2].IsNaturalHopo && (notes[5].Flags & Flags.TAP) != 0);
		Assert.Equal(0.5f, notes[7].Length, 3);
		Assert.Equal(4.25f, notes[12].Time, 3);
		Assert.Equal(0.5f, notes[13].Length, 3);
		// Star power covers notes 9 and 10; only the last note of the phrase also carries
		// STAR_POWER_END.
		Assert.Equal(new[] { Flags.STAR_POWER, Flags.STAR_POWER | Flags.STAR_POWER_END }, notes.Skip(9).Take(2).Select(n => n.Flags));
		Assert.True(notes[11].IsSoloBegin && notes[12].IsSoloEnd);
		Assert.Same(notes[14], notes[13].NextNote);
		Assert.True(notes[14].IsSlave && notes[13].HasLinkedNotes);
		Assert.Equal(3, notes[13].ChordMask);
		Assert.True(notes[6].IsOpenNote && !notes[13].IsOpenNote);
	}

	[Fact]
	public void SixFretChartMapsBlackWhiteAndOpenFrets()
	{
		Assert.Equal("1 8 18 4 64 32", Masks(ChartFixture.Load("sixfret.chart", Instrument.GHLGuitar, ControllerType.GHLiveGuitar)));
	}

	[Fact]
	public void DrumsChartLoadsPadsCymbalsAccentsGhostsFillRollDiscoAndFlam()
	{
		var track = ChartFixture.Load("drums.chart", Instrument.ProDrums, ControllerType.Drums);
		var notes = track.Notes;

		// Note 0 is a kick (128) linked to the next note. Notes 8 to 10 form the lane, and note 14
		// is the flam chord.
		Assert.Equal("128 1 16 4 1 64 1 4 4 4 4 1 16 2 1 2", Masks(track));
		Assert.True(notes[0].HasLinkedNotes && notes[0].NextNote == notes[1]);
		Assert.True(notes[2].IsCymbal && notes[3].IsTom);
		Assert.True(notes[3].IsAccent && notes[4].IsGhost);
		Assert.True(notes[7].IsDrumActivation);
		Assert.Equal(1152u, track.DrumFills.Single().ActivationNote.Tick);
		Assert.Equal(new[] { 1344u, 1440u, 1536u }, notes.Where(n => (n.Flags & Flags.DRUMS_LANE) != 0).Select(n => n.Tick));
		Assert.True((notes[10].Flags & Flags.DRUMS_LANE_END) != 0);
		Assert.Equal(1344u, track.DrumLanes.Single().Tick);
		Assert.True((notes[11].Flags & Flags.DRUMS_DISCO) != 0);
		Assert.True((notes[14].Flags & Flags.DRUMS_FLAM) != 0 && notes[14].IsChord);

		// Read as plain drums, the same chart gives other bits for some notes: the cymbal at note
		// 2 goes from 16 to 2, and note 5 from 64 to 8.
		Assert.Equal("128 1 2 4 1 8 1 4 4 4 4 2 1 2 1 2", Masks(ChartFixture.Load("drums.chart", Instrument.Drums, ControllerType.Drums)));
		// A five-lane kit has no yellow tom: a yellow tom goes to blue (to red when its chord has blue), the flam's second pad too.
		Assert.Equal("128 1 16 4 1 64 1 4 4 4 4 1 16 4 1 4", Masks(ChartFixture.Load("drums.chart", Instrument.ProDrums, ControllerType.FiveLaneDrums)));
	}

	[Fact]
	public void ArticulationModifiersSetEveryNoteOrTheHopos()
	{
		string Kinds(Modifier modifier) => string.Join("", ChartFixture.Load("five.chart", Instrument.Lead, ControllerType.FiveFret, modifier)
			.Notes.Select(n => n.Articulation.ToString()[0]));

		Assert.Equal(new string('S', 15), Kinds(Modifier.AllStrums));
		Assert.Equal(new string('H', 15), Kinds(Modifier.AllHopos));
		Assert.Equal(new string('T', 15), Kinds(Modifier.AllTaps));
		// Against the plain articulations S S H S S T S S H, the hopos at notes 2 and 8 become
		// taps, the tap at note 5 stays, and every strum stays a strum.
		Assert.Equal("SSTSSTSSTSSSSSS", Kinds(Modifier.HoposToTaps));
		var opens = ChartFixture.Load("five.chart", Instrument.Lead, ControllerType.FiveFret, Modifier.AllOpens).Notes;
		Assert.All(opens, n => Assert.Equal(64, n.FretMask));
	}

	[Fact]
	public void LaneModifiersMirrorShuffleDoubleAndCollapseFrets()
	{
		// Mirror swaps 1 with 16 and 2 with 8 and leaves 4 and the open 64 as they are, so the
		// chord 3 becomes 24.
		Assert.Equal("16 8 4 4 24 2 64 1 16 8 4 2 1 16 8", Masks(ChartFixture.Load("five.chart", Instrument.Lead, ControllerType.FiveFret, Modifier.MirrorMode)));
		// On six frets, mirror swaps 1 with 4 and 8 with 32, while 18 and the open 64 stay.
		Assert.Equal("4 32 18 1 64 8", Masks(ChartFixture.Load("sixfret.chart", Instrument.GHLGuitar, ControllerType.GHLiveGuitar, Modifier.MirrorMode)));

		var plain = ChartFixture.Load("five.chart", Instrument.Lead, ControllerType.FiveFret).Notes;
		var shuffled = ChartFixture.Load("five.chart", Instrument.Lead, ControllerType.FiveFret, Modifier.Shuffle).Notes;
		// Shuffle keeps each note's number of frets but moves the frets; loading again with
		// Shuffle gives the same masks, so the shuffle is repeatable for one chart.
		Assert.Equal(plain.Select(n => ColorConverter.CountBits(n.FretMask)), shuffled.Select(n => ColorConverter.CountBits(n.FretMask)));
		Assert.NotEqual(plain.Select(n => n.FretMask), shuffled.Select(n => n.FretMask));
		Assert.Equal(Masks(ChartFixture.Load("five.chart", Instrument.Lead, ControllerType.FiveFret, Modifier.Shuffle)), string.Join(" ", shuffled.Select(n => n.FretMask)));

		var doubled = ChartFixture.Load("five.chart", Instrument.Lead, ControllerType.FiveFret, Modifier.DoubleNotes).Notes;
		// Note 1 has mask 2 alone in the plain chart; doubled, it becomes a two-fret chord that
		// still holds bit 2.
		Assert.Equal(2, ColorConverter.CountBits(doubled[1].FretMask));
		Assert.True(doubled[1].IsChord && (doubled[1].FretMask & 2) != 0);

		var lefty = ChartFixture.Load("sixfret.chart", Instrument.GHLGuitar, ControllerType.GHLiveGuitar).Notes;
		// Swaps 1 with 8 and 4 with 32 on notes that are already loaded, keeping 18 and 64.
		ChartNoteProcessor.CollapseFretBits(lefty);
		Assert.Equal("8 1 18 32 64 4", string.Join(" ", lefty.Select(n => n.FretMask)));
	}

	[Fact]
	public void DrumModifiersKeepDoubleKickDropKicksAndMirrorPads()
	{
		// The plain drum masks have 16 notes. AllStrums gives 17, with an extra kick 128 before
		// the note at index 5, and AllHopos gives 15, without the opening kick.
		Assert.Equal("128 1 2 4 1 128 8 1 4 4 4 4 2 1 2 1 2", Masks(ChartFixture.Load("drums.chart", Instrument.Drums, ControllerType.Drums, Modifier.AllStrums)));
		Assert.Equal("1 2 4 1 8 1 4 4 4 4 2 1 2 1 2", Masks(ChartFixture.Load("drums.chart", Instrument.Drums, ControllerType.Drums, Modifier.AllHopos)));
		// Mirror on pro drums leaves the kick 128 in place and, in this chart, swaps 1 with 8 and
		// 2 with 4.
		Assert.Equal("128 8 64 2 8 16 8 2 2 2 2 8 32 4 8 4", Masks(ChartFixture.Load("drums.chart", Instrument.ProDrums, ControllerType.Drums, Modifier.MirrorMode)));
	}

	[Fact]
	public void TempoMapSoloSectionsAndSongIniAreRead()
	{
		ChartData chart = ChartData.Load(ChartFixture.PathOf("five.chart"));
		// Tick 1728 is the tick of note 12, whose time is 4.25 s in the first test, so the tick
		// and the time agree in both directions.
		Assert.Equal(1728u, chart.TimeToTick(4.25f, true));
		Assert.Equal(new[] { "Intro", "Verse", "_endofsong" }, chart.Sections.Select(s => s.Name));
		Assert.Equal(new[] { 0f, 2f, 4f }, chart.BeatMap.MeasureTimes.Take(3));

		var notes = ChartFixture.Load("five.chart", Instrument.Lead, ControllerType.FiveFret, data: chart).Notes;
		var solo = ChartProcessor.BuildSoloSections(chart, notes, ChartData.Instrument.Guitar, ChartData.DifficultyLevel.Expert).Single();
		// The solo runs from tick 1536 to 1801 and holds notes 11 and 12, at ticks 1536 and 1728.
		Assert.Equal((1536u, 1801u, 2), (solo.StartTick, solo.EndTick, solo.NoteCount));
		solo.NoteCount = 3; // a note count that its notes don't match: the solo is trimmed to them, 0.25 s long
		Assert.Equal(0.25f, ChartProcessor.BuildSoloSections(chart, notes, ChartData.Instrument.Guitar, ChartData.DifficultyLevel.Expert).Single().Length, 3);

		string folder = Directory.CreateTempSubdirectory().FullName;
		File.Copy(ChartFixture.PathOf("five.chart"), Path.Combine(folder, "notes.chart"));
		File.WriteAllText(Path.Combine(folder, "song.ini"), "[Song]\nname = Test Song\nartist = Band\npreview_start_time = 12000\nsong_length = 61500\n");
		SongEntry song = SongEntry.Load(folder);
		// preview_start_time stays in milliseconds (12000), while a song_length of 61500 ms comes
		// back as 61.5 s.
		Assert.Equal(("Test Song", "Band", 12000f, 61.5), (song.Name, song.Artist, song.previewStart, song.Length));
		// The checksum is the hash of the chart file's bytes, the same value ChartFixture gives
		// the current song.
		Assert.Equal(SongHash.Of(File.ReadAllBytes(ChartFixture.PathOf("five.chart"))), song.checksum);
	}
}
