/*
 * Turns one player's chart track into the playable note list plus the sections built on it: drum
 * lanes, drum fills, solo spans, star power marks and a coda. LoadTrack is the entry point: it
 * picks the track for the profile's instrument and difficulty, and BuildTrackNotes collapses each
 * chord of Articulations into one Note with flags and a lane mask. LoadTrack then runs drum or
 * fret modifier passes from ChartNoteProcessor, applies star power, marks solo boundaries and
 * finds the coda. Most results are flags set on shared Note objects, and track.SoloSections is
 * appended by ParseSoloEvents and later pruned by MarkSoloBoundaries. BuildTrackNotes must
 * therefore run before the later passes.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

public static class ChartProcessor
{
	/// <summary>
	/// Maps a pad colour to its fret flag; any colour not listed gives None, which adds no bits
	/// when GetGhlMask ORs the flags together.
	/// </summary>
	private static Note.FretFlags ToFretFlag(Articulations.PadColor color)
	{
		switch (color)
		{
		case Articulations.PadColor.OPEN:
			return Note.FretFlags.Open;
		case Articulations.PadColor.W1:
			return Note.FretFlags.W1;
		case Articulations.PadColor.W2:
			return Note.FretFlags.W2;
		case Articulations.PadColor.W3:
			return Note.FretFlags.W3;
		case Articulations.PadColor.B1:
			return Note.FretFlags.B1;
		case Articulations.PadColor.B2:
			return Note.FretFlags.B2;
		case Articulations.PadColor.B3:
			return Note.FretFlags.B3;
		default:
			return Note.FretFlags.None;
		}
	}
	/// <summary>
	/// Easy, Medium and Hard map by name; Expert and any other value fall through to Expert.
	/// </summary>
	public static StrikeCore.Difficulty ToStrikeDifficulty(ChartData.DifficultyLevel difficulty)
	{
		switch (difficulty)
		{
		case ChartData.DifficultyLevel.Easy:
			return StrikeCore.Difficulty.Easy;
		case ChartData.DifficultyLevel.Medium:
			return StrikeCore.Difficulty.Medium;
		case ChartData.DifficultyLevel.Hard:
			return StrikeCore.Difficulty.Hard;
		default:
			return StrikeCore.Difficulty.Expert;
		}
	}
	public static ChartData.DifficultyLevel FromStrikeDifficulty(StrikeCore.Difficulty difficulty)
	{
		switch (difficulty)
		{
		case StrikeCore.Difficulty.Easy:
			return ChartData.DifficultyLevel.Easy;
		case StrikeCore.Difficulty.Medium:
			return ChartData.DifficultyLevel.Medium;
		case StrikeCore.Difficulty.Hard:
			return ChartData.DifficultyLevel.Hard;
		default:
			return ChartData.DifficultyLevel.Expert;
		}
	}
	/// <summary>
	/// Lead becomes Guitar, Keyboard becomes Keys and GHLCoop becomes GHLGuitarCoop; any instrument
	/// not listed maps to None.
	/// </summary>
	public static ChartData.Instrument ToInstrumentType(StrikeCore.Instrument instrument)
	{
		switch (instrument)
		{
		case StrikeCore.Instrument.Lead:
			return ChartData.Instrument.Guitar;
		case StrikeCore.Instrument.Bass:
			return ChartData.Instrument.Bass;
		case StrikeCore.Instrument.Rhythm:
			return ChartData.Instrument.Rhythm;
		case StrikeCore.Instrument.GHLBass:
			return ChartData.Instrument.GHLBass;
		case StrikeCore.Instrument.GHLGuitar:
			return ChartData.Instrument.GHLGuitar;
		case StrikeCore.Instrument.GHLRhythm:
			return ChartData.Instrument.GHLRhythm;
		case StrikeCore.Instrument.GHLCoop:
			return ChartData.Instrument.GHLGuitarCoop;
		case StrikeCore.Instrument.Drums:
			return ChartData.Instrument.Drums;
		case StrikeCore.Instrument.ProDrums:
			return ChartData.Instrument.ProDrums;
		case StrikeCore.Instrument.GuitarCoop:
			return ChartData.Instrument.GuitarCoop;
		case StrikeCore.Instrument.Keyboard:
			return ChartData.Instrument.Keys;
		default:
			return ChartData.Instrument.None;
		}
	}
	/// <summary>
	/// Pairs each "solo" text event with the first later "soloend" event. The end tick is one past
	/// the soloend tick, so a note on the soloend tick is still inside, because MarkSoloBoundaries
	/// stops at Tick &gt;= EndTick. For example, solo at 960 and soloend at 1920 give StartTick
	/// 960, EndTick 1921 and TickLength 961. A "solo" with no later "soloend" produces no section.
	/// </summary>
	private static void ParseSoloEvents(SongTrack track)
	{
		ChartData chart = track.Chart;
		for (int i = 0; i < track.Events.Count; i++)
		{
			SongEvent songEvent = track.Events[i];
			if (songEvent.Text == "solo")
			{
				uint startTick = songEvent.Tick;
				for (int j = i + 1; j < track.Events.Count; j++)
				{
					SongEvent endEvent = track.Events[j];
					if (endEvent.Text == "soloend")
					{
						uint endTick = endEvent.Tick + 1;
						FretTiming solo = new FretTiming
						{
							StartTime = chart.TickToTime(track.Events[i].Tick),
							Length = chart.TimeBetween(startTick, endTick),
							StartTick = startTick,
							TickLength = (int)(endTick - startTick),
							EndTick = endTick
						};
						track.SoloSections.Add(solo);
						// Resumes the outer scan at the matching soloend, so any "solo" events
						// between the pair are ignored.
						i = j;
						break;
					}
				}
			}
		}
	}
	/// <summary>
	/// Picks one chord member for lane purposes. The low seven bits of ChordMask are pad bits and
	/// bits 7–8 are kick bits. When includeKick is set and any kick bit is present, the target is
	/// the kick bits together; otherwise it is the pad bit chosen by ColorConverter.LowestBit. A
	/// member matches only if its FretMask equals the target exactly, and null is returned if none
	/// does.
	/// </summary>
	private static Note FindLaneNote(Note note, bool includeKick = false)
	{
		uint chordMask = note.ChordMask;
		uint target;
		if (includeKick && (chordMask & 0x180) != 0)
		{
			target = chordMask & 0x180;
		}
		else
		{
			target = ColorConverter.LowestBit(chordMask & 0x7F);
		}
		Note.ChordEnumerator chord = note.Chord.GetEnumerator();
		while (chord.MoveNext())
		{
			Note current = chord.Current;
			if (current.FretMask == target)
			{
				return current;
			}
		}
		return null;
	}
	/// <summary>
	/// Fill rule: the highest pad bit wins. Only a chord with no pad bits falls back to a kick bit,
	/// and only when includeKick is set. With neither, the target stays 0 and matches only a member
	/// whose FretMask is 0.
	/// </summary>
	private static Note FindFillNote(Note note, bool includeKick = false)
	{
		ushort chordMask = note.ChordMask;
		uint padMask = chordMask & 0x7Fu;
		uint kickMask = chordMask & 0x180u;
		uint target = 0u;
		if (padMask > 0)
		{
			target = ColorConverter.HighestBit(padMask);
		}
		else if (includeKick && kickMask != 0)
		{
			target = ColorConverter.LowestBit(kickMask);
		}
		Note.ChordEnumerator chord = note.Chord.GetEnumerator();
		while (chord.MoveNext())
		{
			Note current = chord.Current;
			if (current.FretMask == target)
			{
				return current;
			}
		}
		return null;
	}
	private static Note FindChordNote(Note note, bool laneNote = false, bool includeKick = false)
	{
		if (laneNote)
		{
			return FindLaneNote(note, includeKick);
		}
		return FindFillNote(note, includeKick);
	}
	/// <summary>
	/// Reports the fill marker that sits on the chart's coda tick. The returned NoteEvent carries
	/// the marker's start tick in Flags and its tick length in Lane. It returns null when the chart
	/// has no coda event or no marker shares its tick.
	/// </summary>
	public static NoteEvent FindCodaSection(List<Note> notes, ChartData chart, SongTrack track)
	{
		if (chart.CodaEvent != null)
		{
			foreach (SongMarker marker in track.FillMarkers)
			{
				if (chart.CodaEvent.Tick == marker.Tick)
				{
					uint startTick = marker.Tick;
					uint endTick = marker.Tick + marker.TickLength;
					return new NoteEvent
					{
						Time = marker.Time,
						Duration = track.Chart.TimeBetween(startTick, endTick),
						Flags = startTick,
						Lane = (int)marker.TickLength
					};
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Builds fills from measure lines and is used when the track has no fill markers. It tries
	/// every fourth measure from index 1. A fill starts halfway through the previous measure and
	/// ends on the chord nearest the measure line, plus padding. searchIndex only moves forward, so
	/// notes must be in tick order. An empty list returns no fills.
	/// </summary>
	public static List<PlayerNetworkData> BuildDrumFills(List<Note> notes, SongTrack track)
	{
		List<float> measureTimes = track.Chart.BeatMap.MeasureTimes;
		List<PlayerNetworkData> fills = new List<PlayerNetworkData>();
		if (notes?.Count == 0)
		{
			return fills;
		}
		int searchIndex = 0;
		// 12 ticks scaled to the chart's resolution; a chart at twice
		// TimingConstants.DefaultResolution gets 24.
		uint padding = (uint)UnityEngine.Mathf.RoundToInt(12f * track.Chart.Resolution / TimingConstants.DefaultResolution);
		for (int j = 1; j < measureTimes.Count; j += 4)
		{
			// Midpoint of measure j-1: with measure times 2.0 s and 4.0 s the fill starts at 3.0
			// s.
			float fillStart = measureTimes[j - 1] + (measureTimes[j] - measureTimes[j - 1]) / 2f;
			float measureTime = measureTimes[j];
			int closest = ChordHelpers.FindClosestIndex(notes, track.Chart.TimeToTick(measureTime, true), searchIndex);
			if (closest == -1)
			{
				// Together with the loop's +4 this moves on by a single measure, so a failed
				// measure is retried one measure later instead of four. For example, j = 5 becomes
				// 2 and then 6.
				j -= 3;
				continue;
			}
			Note note = notes[closest];
			float distance = note.Time - measureTime;
			distance = ((distance < 0f) ? (0f - distance) : distance);
			// A chord more than a quarter second from the measure line does not anchor a fill; the
			// same one-measure retry applies.
			if (distance > 0.25f)
			{
				j -= 3;
				continue;
			}
			searchIndex = closest;
			// The fill ends on the chord's highest pad, or on its kick if it has no pad, and that
			// note is flagged DRUM_ACTIVATION.
			Note activationNote = FindChordNote(note, laneNote: false, includeKick: true);
			if (activationNote != null)
			{
				activationNote.Flags |= Note.NoteFlags.DRUM_ACTIVATION;
				uint startTick = track.Chart.TimeToTick(fillStart, true);
				PlayerNetworkData fill = new PlayerNetworkData
				{
					StartTime = fillStart,
					TimeLength = track.Chart.TimeBetween(startTick, activationNote.Tick + padding),
					ActivationNote = activationNote,
					StartTick = startTick,
					TickLength = (int)(activationNote.Tick + padding - startTick),
					IsActive = true
				};
				fills.Add(fill);
			}
		}
		return fills;
	}
	/// <summary>
	/// Builds one fill per fill marker, skipping the marker on the coda tick, which FindCodaSection
	/// reports instead. The activation chord is searched for near the marker's end, with the marker
	/// start and the end plus searchWindow passed as bounds. The fill runs from the marker's start
	/// to the activation note plus padding.
	/// </summary>
	public static List<PlayerNetworkData> BuildTrillFills(List<Note> notes, ChartData chart, SongTrack track)
	{
		List<PlayerNetworkData> fills = new List<PlayerNetworkData>(track.FillMarkers.Count);
		// 6 ticks scaled to the chart's resolution, in the same way as the 12-tick padding below.
		uint searchWindow = (uint)UnityEngine.Mathf.RoundToInt(6f * chart.Resolution / TimingConstants.DefaultResolution);
		uint padding = (uint)UnityEngine.Mathf.RoundToInt(12f * track.Chart.Resolution / TimingConstants.DefaultResolution);
		foreach (SongMarker marker in track.FillMarkers)
		{
			if (chart.CodaEvent != null && chart.CodaEvent.Tick == marker.Tick)
			{
				continue;
			}
			uint endTick = marker.Tick + marker.TickLength;
			Note note = ChordHelpers.FindNoteNear(notes, endTick, marker.Tick, endTick + searchWindow, 0);
			if (note != null)
			{
				Note activationNote = FindChordNote(note, laneNote: false, includeKick: true);
				if (activationNote != null)
				{
					activationNote.Flags |= Note.NoteFlags.DRUM_ACTIVATION;
					PlayerNetworkData fill = new PlayerNetworkData
					{
						StartTime = marker.Time,
						TimeLength = track.Chart.TimeBetween(marker.Tick, activationNote.Tick + padding),
						ActivationNote = activationNote,
						StartTick = marker.Tick,
						TickLength = (int)(activationNote.Tick - marker.Tick + padding),
						IsActive = true
					};
					fills.Add(fill);
				}
			}
		}
		return fills;
	}
	/// <summary>
	/// Counts and flags the notes of each solo section in one forward pass. The note index i is
	/// shared across sections, so both notes and sections must be in tick order. For example, a
	/// section 960–1921 with notes at 900, 960, 1440, 1920 and 2000 skips 900, counts three and
	/// stops at 2000. The 960 chord gets SOLO_BEGIN and the 1920 chord gets SOLO_END.
	/// </summary>
	public static void MarkSoloBoundaries(List<Note> notes, SongTrack track)
	{
		int i = 0;
		bool isDrums = track.Instrument == ChartData.Instrument.Drums || track.Instrument == ChartData.Instrument.ProDrums;
		for (int j = 0; j < track.SoloSections.Count; j++)
		{
			FretTiming solo = track.SoloSections[j];
			Note firstNote = null;
			int noteCount = 0;
			while (i < notes.Count)
			{
				Note note = notes[i];
				if (note.Tick < solo.StartTick)
				{
					i++;
					continue;
				}
				// On non-drum tracks, slave notes are stepped over and not counted.
				if (note.IsSlave && !isDrums)
				{
					i++;
					continue;
				}
				if (note.Tick >= solo.EndTick)
				{
					break;
				}
				if (firstNote == null)
				{
					firstNote = note;
				}
				noteCount++;
				i++;
			}
			if (noteCount == 0)
			{
				// A section with no notes is removed, and j-- keeps the loop on the item that has
				// shifted into its slot.
				track.SoloSections.RemoveAt(j--);
				continue;
			}
			solo.NoteCount = noteCount;
			Note.ChordEnumerator chord = firstNote.Chord.GetEnumerator();
			while (chord.MoveNext())
			{
				chord.Current.Flags |= Note.NoteFlags.SOLO_BEGIN;
			}
			// notes[i - 1] is the last note the scan passed before it stopped at the section end
			// or at the list end.
			chord = notes[i - 1].Chord.GetEnumerator();
			while (chord.MoveNext())
			{
				chord.Current.Flags |= Note.NoteFlags.SOLO_END;
			}
		}
	}
	/// <summary>
	/// Gives Easy to Expert as 0 to 3; any other value counts as 3. IndexToDifficulty reverses
	/// this.
	/// </summary>
	public static int DifficultyIndex(ChartData.DifficultyLevel difficulty)
	{
		switch (difficulty)
		{
		case ChartData.DifficultyLevel.Easy:
			return 0;
		case ChartData.DifficultyLevel.Medium:
			return 1;
		case ChartData.DifficultyLevel.Hard:
			return 2;
		case ChartData.DifficultyLevel.Expert:
			return 3;
		default:
			return 3;
		}
	}
	/// <summary>
	/// Indexes outside 0–3 give Expert.
	/// </summary>
	public static ChartData.DifficultyLevel IndexToDifficulty(int index)
	{
		switch (index)
		{
		case 0:
			return ChartData.DifficultyLevel.Easy;
		case 1:
			return ChartData.DifficultyLevel.Medium;
		case 2:
			return ChartData.DifficultyLevel.Hard;
		case 3:
			return ChartData.DifficultyLevel.Expert;
		default:
			return ChartData.DifficultyLevel.Expert;
		}
	}
	/// <summary>
	/// Searches strictly after startIndex for a marker of the given difficulty and returns -1 when
	/// none is left.
	/// </summary>
	private static int FindNextPhraseMarker(List<PhraseMarker> markers, int startIndex, int difficulty)
	{
		for (int i = startIndex + 1; i < markers.Count; i++)
		{
			if (markers[i].DifficultyIndex == difficulty)
			{
				return i;
			}
		}
		return -1;
	}
	/// <summary>
	/// Flags disco regions on the raw notes. A marker for this difficulty whose text ends in 'd'
	/// opens a region. The region closes at the next marker of the same difficulty whose text does
	/// not end in 'd', so further 'd' markers in between are passed over. Without such a closer,
	/// the region runs to two ticks past the last note. BuildTrackNotes calls this before it reads
	/// IsDisco on each source.
	/// </summary>
	private static void ApplyDiscoFlips(SongTrack track)
	{
		List<PhraseMarker> markers = track.MixEvents;
		int difficulty = DifficultyIndex(track.Difficulty);
		long lastEnd = 0L;
		for (int j = 0; j < markers.Count; j++)
		{
			PhraseMarker marker = markers[j];
			string text = marker.Text;
			// lastEnd drops opening markers that fall inside the region just handled, so regions
			// never overlap.
			if (marker.DifficultyIndex != difficulty || text[text.Length - 1] != 'd' || marker.Tick < lastEnd)
			{
				continue;
			}
			int endIndex = -1;
			int index = j;
			PhraseMarker endMarker = null;
			string endText;
			while (true)
			{
				index = FindNextPhraseMarker(markers, index, difficulty);
				if (index == -1)
				{
					break;
				}
				endMarker = markers[index];
				endText = endMarker.Text;
				if (endText[endText.Length - 1] != 'd')
				{
					endIndex = index;
					break;
				}
			}
			uint startTick = marker.Tick;
			uint endTick = ((endMarker != null) ? endMarker.Tick : 0u);
			if (endIndex == -1)
			{
				endTick = track.Notes[track.Notes.Count - 1].Tick + 2;
			}
			lastEnd = endTick;
			// Notes from startTick to endTick - 1 are visited, with k running from first up to but
			// not including last.
			var (first, last) = TickSearch.FindTickRange<Articulations>(track.Notes, startTick, endTick - 1);
			for (int k = first; k < last; k++)
			{
				switch (track.Notes[k].Color)
				{
				case Articulations.PadColor.TOM_YELLOW:
				case Articulations.PadColor.CYM_YELLOW:
				case Articulations.PadColor.TOM_RED:
					track.Notes[k].Flags |= Articulations.RawNoteFlags.DISCO;
					break;
				}
			}
		}
	}
	/// <summary>
	/// Turns each lane event into a DrumLane. The first note with a pad bit after laneEvent.Tick -
	/// 1 anchors the lane, and its lane-rule member gives laneMask. A double lane also ORs in the
	/// fill-rule member of the next padded note. Every note from the anchor to lastIndex that
	/// shares a bit with laneMask gets DRUMS_LANE, and the last of them also gets DRUMS_LANE_END.
	/// </summary>
	public static List<DrumLane> BuildDrumRolls(List<Note> notes, SongTrack track)
	{
		List<DrumLane> lanes = new List<DrumLane>(track.DrumLaneEvents.Count);
		if (notes.Count == 0)
		{
			return lanes;
		}
		// 127 is the seven pad bits (0x7F), so notes with only kick bits cannot anchor a lane.
		ushort padMask = 127;
		uint padding = (uint)UnityEngine.Mathf.RoundToInt(12f * track.Chart.Resolution / TimingConstants.DefaultResolution);
		foreach (DrumLaneEvent laneEvent in track.DrumLaneEvents)
		{
			int i = ChordHelpers.FindNextWithMask(notes, laneEvent.Tick - 1, padMask, 0);
			Note firstNote = notes[i];
			ushort laneMask = FindChordNote(firstNote, laneNote: true).FretMask;
			Note secondNote = null;
			if (laneEvent.IsDouble)
			{
				int j = ChordHelpers.FindNextWithMask(notes, firstNote.Tick, padMask, i);
				secondNote = notes[j];
				Note secondLaneNote = FindChordNote(secondNote);
				laneMask |= secondLaneNote.FretMask;
			}
			int lastIndex = ChordHelpers.FindFirstAfter(notes, laneEvent.Tick + laneEvent.TickLength + 1, i);
			if (lastIndex == -1)
			{
				lastIndex = notes.Count - 1;
			}
			int endIndex = i;
			// A lane whose anchor is also the last candidate produces no DrumLane and no flags.
			if (i != lastIndex)
			{
				for (int j = i; j <= lastIndex; j++)
				{
					if ((notes[j].FretMask & laneMask) != 0)
					{
						if (laneEvent.IsDouble)
						{
							notes[j].Flags |= Note.NoteFlags.DRUMS_LANE_DOUBLE;
						}
						notes[j].Flags |= Note.NoteFlags.DRUMS_LANE;
						endIndex = j;
					}
				}
				notes[endIndex].Flags |= Note.NoteFlags.DRUMS_LANE_END;
				// The lane is padded on both sides while Tick stays at the event tick. With
				// padding 12, event tick 960 and last lane note 1440, Time is at tick 948 and
				// TickLength is 480 + 24 = 504.
				DrumLane lane = new DrumLane
				{
					Time = track.Chart.TickToTime(laneEvent.Tick - padding),
					Length = track.Chart.TimeBetween(laneEvent.Tick - padding, notes[endIndex].Tick + padding),
					FirstNote = firstNote,
					SecondNote = secondNote,
					Tick = laneEvent.Tick,
					TickLength = (int)(notes[endIndex].Tick - laneEvent.Tick) + (int)padding * 2,
					IsDouble = laneEvent.IsDouble
				};
				lanes.Add(lane);
			}
		}
		return lanes;
	}
	/// <summary>
	/// Drum pads use their DrumPads value as the mask, GHL instruments combine the flags of their
	/// chord members, and every other instrument uses GetFretMask.
	/// </summary>
	private static ushort GetNoteMask(Articulations note, StrikeCore.Instrument instrument)
	{
		switch (instrument)
		{
		case StrikeCore.Instrument.GHLGuitar:
		case StrikeCore.Instrument.GHLBass:
		case StrikeCore.Instrument.GHLRhythm:
		case StrikeCore.Instrument.GHLCoop:
			return GetGhlMask(note);
		case StrikeCore.Instrument.Lead:
		case StrikeCore.Instrument.Bass:
		case StrikeCore.Instrument.Rhythm:
		case StrikeCore.Instrument.GuitarCoop:
		case StrikeCore.Instrument.Keyboard:
			return GetFretMask(note);
		case StrikeCore.Instrument.Drums:
		case StrikeCore.Instrument.ProDrums:
			return (ushort)GetDrumPad(note);
		default:
			return GetFretMask(note);
		}
	}
	/// <summary>
	/// Builds vocal phrases from the chart's vocal events. Each PhraseStart ends at the next
	/// PhraseEnd or PhraseStart; a start with neither after it is dropped. Each phrase then
	/// collects its lyrics, and a phrase with no lyrics is removed.
	/// </summary>
	public static List<TrackData> BuildStarPowerPhrases(ChartData chart)
	{
		List<TrackData> phrases = new List<TrackData>();
		for (int i = 0; i < chart.VocalEvents.Count; i++)
		{
			if (chart.VocalEvents[i].Type == TrackEvent.TrackEventType.PhraseStart)
			{
				double startTime = chart.TickToTime(chart.VocalEvents[i].Tick);
				// -1 marks that no end was found.
				double endTime = -1.0;
				uint endTick = 0u;
				for (int j = i + 1; j < chart.VocalEvents.Count; j++)
				{
					TrackEvent trackEvent = chart.VocalEvents[j];
					if (trackEvent.Type == TrackEvent.TrackEventType.PhraseEnd || trackEvent.Type == TrackEvent.TrackEventType.PhraseStart)
					{
						endTick = trackEvent.Tick;
						endTime = chart.TickToTime(endTick);
						break;
					}
				}
				if (endTime != -1.0)
				{
					TrackData phrase = new TrackData
					{
						StartTime = startTime,
						EndTime = endTime,
						StartTick = chart.VocalEvents[i].Tick,
						EndTick = endTick,
						Duration = endTime - startTime
					};
					phrases.Add(phrase);
				}
			}
		}
		if (phrases.Count > 0)
		{
			for (int i = 0; i < phrases.Count; i++)
			{
				int lyricCount = 0;
				for (int k = 0; k < chart.VocalEvents.Count; k++)
				{
					TrackEvent trackEvent = chart.VocalEvents[k];
					if (trackEvent.Type == TrackEvent.TrackEventType.LyricText)
					{
						string text = trackEvent.Text;
						if (text != null && text.Length != 0 && !(text == "+"))
						{
							uint tick = trackEvent.Tick;
							// The tick bounds are inclusive at both ends, but a lyric on the next
							// phrase's start tick belongs to that next phrase.
							if (tick >= phrases[i].StartTick && tick <= phrases[i].EndTick && (i >= phrases.Count - 1 || tick != phrases[i + 1].StartTick))
							{
								lyricCount++;
								Lyric lyric = new Lyric
								{
									Text = text,
									StartTime = chart.TickToTime(tick),
									EndTime = chart.TickToTime(tick)
								};
								phrases[i].Lyrics.Add(lyric);
							}
						}
					}
				}
				if (lyricCount == 0)
				{
					// Decrementing i makes the loop look at the phrase that shifted into this
					// slot. When the list becomes empty the loop ends anyway.
					phrases.RemoveAt(i);
					if (phrases.Count > 0)
					{
						i--;
					}
				}
			}
		}
		return phrases;
	}
	/// <summary>
	/// Creates one Note per chord from the raw track. A source whose ChordParent is the last source
	/// turned into a Note is skipped, so chord members do not become separate notes. Flags come
	/// from the source's properties, and the mask comes from GetNoteMask. Afterwards overlapping
	/// sustains are marked, and solo events are parsed for non-MIDI charts.
	/// </summary>
	public static List<Note> BuildTrackNotes(ChartData chart, SongTrack track, StrikeCore.Instrument instrument, StrikeCore.ControllerType controllerType)
	{
		List<Note> notes = new List<Note>();
		if (track.Notes.Count == 0)
		{
			return notes;
		}
		// For MIDI charts, a sustain at or below a third of a beat keeps length 0. At resolution
		// 480 the limit is 160, so a 160-tick note stays at 0 and a 161-tick note keeps its
		// length. TickLength is stored either way.
		int minSustain = (int)chart.Resolution / 3;
		bool isMIDIChart = GlobalVariables.Instance.SongSettings.isMIDIChart;
		bool isFiveFret = controllerType == StrikeCore.ControllerType.FiveFret;
		Articulations previousRoot = null;
		Articulations previousSource = null;
		Note previousNote = null;
		if (instrument == StrikeCore.Instrument.Drums || instrument == StrikeCore.Instrument.ProDrums)
		{
			ApplyDiscoFlips(track);
		}
		foreach (Articulations source in track.Notes)
		{
			if (source.ChordParent == previousRoot)
			{
				continue;
			}
			previousRoot = source;
			float length = 0f;
			if (!isMIDIChart || (isMIDIChart && source.TickLength > minSustain))
			{
				length = chart.TimeBetween(source.Tick, source.Tick + source.TickLength);
			}
			Note.NoteFlags flags = Note.NoteFlags.NONE;
			if (source.IsChord)
			{
				flags |= Note.NoteFlags.CHORD;
			}
			if (source.IsForced)
			{
				flags |= Note.NoteFlags.FORCED;
			}
			if (source.IsTap)
			{
				flags |= Note.NoteFlags.TAP;
			}
			if (source.IsDisco)
			{
				flags |= Note.NoteFlags.DRUMS_DISCO;
			}
			if (source.IsFlam)
			{
				flags |= Note.NoteFlags.DRUMS_FLAM;
			}
			// Accent takes precedence, so a source that is both accent and ghost gets only
			// DRUMS_ACCENT.
			if (source.IsAccent)
			{
				flags |= Note.NoteFlags.DRUMS_ACCENT;
			}
			else if (source.IsGhost)
			{
				flags |= Note.NoteFlags.DRUMS_GHOST;
			}
			// Inside disco regions the yellow cymbal is flagged as snare and the red tom as
			// cymbal, which swaps the usual red-tom snare mapping below.
			if (source.IsDisco)
			{
				if (source.Color == Articulations.PadColor.CYM_YELLOW)
				{
					flags |= Note.NoteFlags.DRUMS_SNARE;
				}
				else if (source.Color == Articulations.PadColor.TOM_RED)
				{
					flags |= Note.NoteFlags.DRUMS_CYMBAL;
				}
			}
			else if (source.Color == Articulations.PadColor.TOM_RED)
			{
				flags |= Note.NoteFlags.DRUMS_SNARE;
			}
			else if (source.IsTom)
			{
				flags |= Note.NoteFlags.DRUMS_TOM;
			}
			else if (source.IsCymbal)
			{
				flags |= Note.NoteFlags.DRUMS_CYMBAL;
			}
			ushort mask = GetNoteMask(source, instrument);
			// A disjoint source on the same tick as the previous one either joins an earlier chord
			// or becomes a linked second note.
			if (source.IsDisjoint && previousNote != null && previousSource.Tick == source.Tick)
			{
				// On five-fret controllers, a successful merge ORs the mask into an earlier note
				// and creates no new note.
				if (isFiveFret && MergeIntoChord(mask, previousNote))
				{
					continue;
				}
				previousNote.Flags |= Note.NoteFlags.DISJOINT | Note.NoteFlags.EXTENDED_SUSTAIN;
				if (instrument == StrikeCore.Instrument.Drums || instrument == StrikeCore.Instrument.ProDrums)
				{
					flags |= Note.NoteFlags.DISJOINT;
				}
				else
				{
					// Non-drum disjoint notes are also marked SLAVE, which MarkSoloBoundaries and
					// BuildSoloSections leave out of their counts.
					flags |= Note.NoteFlags.DISJOINT | Note.NoteFlags.SLAVE | Note.NoteFlags.EXTENDED_SUSTAIN;
				}
			}
			Note note = new Note(source.Time, length, mask, source.Articulation, flags, source.Tick, (int)source.TickLength);
			if (note.HasLinkedNotes)
			{
				previousNote.NextNote = note;
				note.PreviousNote = previousNote;
			}
			notes.Add(note);
			previousNote = note;
			previousSource = source;
		}
		MarkExtendedSustains(notes);
		if (!isMIDIChart)
		{
			ParseSoloEvents(track);
		}
		return notes;
	}
	/// <summary>
	/// Loads and post-processes one player's track. ProDrums charts read the Drums track. An empty
	/// note list returns at once with lanes, fills and coda left null. Drum fills are built last,
	/// so their activation notes come from the final, modified list.
	/// </summary>
	public static LoadedTrack LoadTrack(BasePlayer player, ChartData chart, bool applyStarPower = true)
	{
		StrikeCore.Instrument instrument = player.Input.Profile.instrument;
		StrikeCore.ControllerType controllerType = player.Input.Profile.controllerType.GetControllerType;
		NetPlayerProfile profile = player.Input.Profile;
		ChartData.Instrument trackInstrument = profile.ChartInstrument;
		if (profile.ChartInstrument == ChartData.Instrument.ProDrums)
		{
			trackInstrument = ChartData.Instrument.Drums;
		}
		LoadedTrack loaded = default(LoadedTrack);
		SongTrack track = chart.GetTrack(trackInstrument, profile.Difficulty);
		loaded.Notes = BuildTrackNotes(chart, track, profile.instrument, controllerType);
		loaded.DrumLanes = null;
		loaded.DrumFills = null;
		if (loaded.Notes.Count == 0)
		{
			return loaded;
		}
		if (profile.IsDrumsInstrument)
		{
			ChartNoteProcessor.ResolveSustainFlags(loaded.Notes, instrument, GlobalVariables.Instance.SongSettings.forceFiveLane);
			ChartNoteProcessor.InsertFlamNotes(loaded.Notes, loaded.DrumFills);
			// Drum lanes are built before the removal and shuffle passes below.
			loaded.DrumLanes = BuildDrumRolls(loaded.Notes, track);
			if (!profile.HasModifier(StrikeCore.Modifier.AllStrums))
			{
				ChartNoteProcessor.RemoveMarkedNotes(loaded.Notes, instrument);
			}
			if (controllerType == StrikeCore.ControllerType.FiveLaneDrums)
			{
				ChartNoteProcessor.ResolveSustainStates(loaded.Notes, instrument);
			}
			if (instrument != StrikeCore.Instrument.ProDrums)
			{
				ChartNoteProcessor.ShiftFlagsRight(loaded.Notes, instrument);
				ChartNoteProcessor.ClearFlagBits(loaded.Notes, instrument);
			}
			else
			{
				ChartNoteProcessor.ApplyDrumsDiscoFlag(loaded.Notes);
			}
			if (profile.HasModifier(StrikeCore.Modifier.Shuffle))
			{
				ChartNoteProcessor.RandomizeNoteMasks(loaded.Notes, instrument);
			}
			if (profile.HasModifier(StrikeCore.Modifier.MirrorMode))
			{
				ChartNoteProcessor.RemapFretBits(loaded.Notes, instrument);
			}
			if (profile.HasModifier(StrikeCore.Modifier.AllHopos))
			{
				ChartNoteProcessor.RemoveUnlinkedNotes(loaded.Notes, instrument);
			}
			if (profile.HasModifier(StrikeCore.Modifier.AllTaps))
			{
				ChartNoteProcessor.RemoveDuplicateTimes(loaded.Notes, instrument);
			}
			if (profile.HasModifier(StrikeCore.Modifier.AllStrums))
			{
				ChartNoteProcessor.RemoveUnusedNotes(loaded.Notes, instrument);
			}
			// Marker-based fills are used when the track has fill markers; otherwise fills are
			// derived from measure lines.
			if (track.FillMarkers.Count == 0)
			{
				loaded.DrumFills = BuildDrumFills(loaded.Notes, track);
			}
			else
			{
				loaded.DrumFills = BuildTrillFills(loaded.Notes, chart, track);
			}
		}
		else
		{
			if (profile.HasModifier(StrikeCore.Modifier.Shuffle))
			{
				ChartNoteProcessor.RandomizeNoteMasks(loaded.Notes, instrument);
			}
			if (profile.HasModifier(StrikeCore.Modifier.MirrorMode))
			{
				ChartNoteProcessor.RemapFretBits(loaded.Notes, instrument);
			}
			if (profile.HasModifier(StrikeCore.Modifier.DoubleNotes))
			{
				ChartNoteProcessor.AssignChordFrets(loaded.Notes, controllerType);
			}
			// Only the first matching articulation modifier applies, in the order AllOpens,
			// AllTaps, AllHopos, AllStrums, HoposToTaps. Shuffle, MirrorMode and DoubleNotes each
			// apply on their own.
			if (profile.HasModifier(StrikeCore.Modifier.AllOpens))
			{
				ChartNoteProcessor.AssignStrumMasks(loaded.Notes, instrument);
			}
			else if (profile.HasModifier(StrikeCore.Modifier.AllTaps))
			{
				ChartNoteProcessor.ApplyTapArticulationDirect(loaded.Notes, instrument);
			}
			else if (profile.HasModifier(StrikeCore.Modifier.AllHopos))
			{
				ChartNoteProcessor.ApplyHopoArticulation(loaded.Notes, instrument);
			}
			else if (profile.HasModifier(StrikeCore.Modifier.AllStrums))
			{
				ChartNoteProcessor.ApplyStrumArticulation(loaded.Notes, instrument);
			}
			else if (profile.HasModifier(StrikeCore.Modifier.HoposToTaps))
			{
				ChartNoteProcessor.ApplyTapArticulation(loaded.Notes, instrument);
			}
		}
		List<StarPowerPhrase> phrases = track.StarPowerPhrases;
		// Star power runs only with at least one phrase, since ApplyStarPower reads the first
		// phrase before any note.
		applyStarPower = phrases.Count > 0 && applyStarPower;
		if (applyStarPower)
		{
			ApplyStarPower(loaded.Notes, phrases);
		}
		// Solo flags are set on the final note list, after every modifier pass.
		MarkSoloBoundaries(loaded.Notes, track);
		loaded.CodaSection = FindCodaSection(loaded.Notes, chart, track);
		return loaded;
	}
	/// <summary>
	/// Walks notes and phrases together; both must be in tick order, and phrases must be non-empty.
	/// A note inside a phrase's [Tick, Tick + TickLength) gets STAR_POWER. The last such note
	/// before the phrase end gets STAR_POWER_END on every chord member. For example, a phrase at
	/// 960 with length 480 ends at 1440. If the notes are at 1200 and 1440, the note at 1200 gets
	/// both flags and the note at 1440 is outside the phrase.
	/// </summary>
	public static void ApplyStarPower(List<Note> notes, List<StarPowerPhrase> phrases)
	{
		StarPowerState state;
		state.spPhrases = phrases;
		state.currentStarpowerIndex = 0;
		state.spPhrase = null;
		state.spEnd = 0u;
		AdvanceStarPower(ref state);
		for (int i = 0; i < notes.Count; i++)
		{
			Note note = notes[i];
			Note nextNote = notes.Count > i + 1 ? notes[i + 1] : null;
			// Moves to the next phrase while the note is past the current one. Once the index
			// reaches Count, AdvanceStarPower leaves the last phrase loaded and the condition
			// stops the loop.
			while (note.Tick >= state.spEnd && state.currentStarpowerIndex < state.spPhrases.Count)
			{
				state.currentStarpowerIndex++;
				AdvanceStarPower(ref state);
			}
			if (note.Tick >= state.spPhrase.Tick && note.Tick < state.spEnd)
			{
				note.Flags |= Note.NoteFlags.STAR_POWER;
				if (nextNote == null || nextNote.Tick >= state.spEnd)
				{
					Note.ChordEnumerator chord = note.Chord.GetEnumerator();
					while (chord.MoveNext())
					{
						chord.Current.Flags |= Note.NoteFlags.STAR_POWER_END;
					}
				}
			}
		}
	}
	/// <summary>
	/// Walks back from lastNote through PreviousNote links. The first note that shares a lane with
	/// mask gets mask ORed in, truncated to its low eight bits by the byte cast. It returns false
	/// if no earlier linked note shares a lane.
	/// </summary>
	private static bool MergeIntoChord(ushort mask, Note lastNote)
	{
		Note.LaneFlags lanes = ToLaneMask(mask);
		for (Note note = lastNote; note != null; note = note.PreviousNote)
		{
			if ((ToLaneMask(note.FretMask) & lanes) != 0)
			{
				note.FretMask |= (byte)mask;
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Folds bits 3–5 onto bits 0–2 and moves bit 6 to bit 3. For example, 0x12 (bits 1 and 4)
	/// gives lane 2, and 0x40 gives 8.
	/// </summary>
	internal static Note.LaneFlags ToLaneMask(ushort mask)
	{
		return (Note.LaneFlags)(((mask >> 3) | (mask & 7)) & 0xF);
	}
	private static ushort GetGhlMask(Articulations note)
	{
		ushort mask = 0;
		foreach (Articulations chordNote in note.GetChord())
		{
			mask |= (ushort)ToFretFlag(chordNote.Color);
		}
		return mask;
	}
	/// <summary>
	/// When bit 0x20 is set, the whole mask is replaced by Open, dropping any other bits.
	/// </summary>
	private static ushort GetFretMask(Articulations note)
	{
		int mask = note.Mask;
		if ((mask & 0x20) != 0)
		{
			return (ushort)Note.FretFlags.Open;
		}
		return (ushort)mask;
	}
	/// <summary>
	/// Colours not listed give None, which is a zero mask.
	/// </summary>
	private static Note.DrumPads GetDrumPad(Articulations note)
	{
		switch (note.Color)
		{
		case Articulations.PadColor.DOUBLEKICK_ORANGE:
			return Note.DrumPads.DoubleKickOrange;
		case Articulations.PadColor.KICK_ORANGE:
			return Note.DrumPads.KickOrange;
		case Articulations.PadColor.TOM_RED:
			return Note.DrumPads.TomRed;
		case Articulations.PadColor.TOM_YELLOW:
			return Note.DrumPads.TomYellow;
		case Articulations.PadColor.TOM_BLUE:
			return Note.DrumPads.TomBlue;
		case Articulations.PadColor.TOM_GREEN:
			return Note.DrumPads.TomGreen;
		case Articulations.PadColor.CYM_YELLOW:
			return Note.DrumPads.CymbalYellow;
		case Articulations.PadColor.CYM_BLUE:
			return Note.DrumPads.CymbalBlue;
		case Articulations.PadColor.CYM_GREEN:
			return Note.DrumPads.CymbalGreen;
		case Articulations.PadColor.FIVELANE_DRUM_GREEN:
			return Note.DrumPads.FiveLaneGreen;
		default:
			return Note.DrumPads.None;
		}
	}
	/// <summary>
	/// Matches a track's solo sections against notes already flagged by MarkSoloBoundaries or
	/// FilterNotesInRange. Counting starts at the first SOLO_BEGIN note in the section's range and
	/// ends at a SOLO_END note. If the count differs from NoteCount, a trimmed section from the
	/// first to the last note is returned; otherwise the original FretTiming object is reused.
	/// Sections outside the notes' span, or with no SOLO_END in range, are left out.
	/// </summary>
	public static List<FretTiming> BuildSoloSections(ChartData chart, List<Note> notes, ChartData.Instrument instrument, ChartData.DifficultyLevel difficulty)
	{
		List<FretTiming> soloSections = chart.GetTrack(instrument, difficulty).SoloSections;
		bool isDrums = instrument == ChartData.Instrument.Drums || instrument == ChartData.Instrument.ProDrums;
		List<FretTiming> sections = new List<FretTiming>();
		if (notes.Count == 0)
		{
			return sections;
		}
		int searchIndex = 0;
		uint minNote = notes[0].Tick;
		Note lastNote = notes[notes.Count - 1];
		uint maxNote = lastNote.Tick + (uint)lastNote.TickLength;
		foreach (FretTiming solo in soloSections)
		{
			if (solo.EndTick < minNote || solo.StartTick > maxNote)
			{
				continue;
			}
			int noteCount = 0;
			bool inSolo = false;
			Note firstNote = null;
			foreach (var (index, note) in ChordHelpers.EnumerateRange(notes, solo.StartTick, solo.EndTick, searchIndex))
			{
				if (note.IsSoloBegin && !inSolo)
				{
					inSolo = true;
					firstNote = note;
				}
				if (!inSolo)
				{
					continue;
				}
				searchIndex = index;
				if (!note.IsSlave)
				{
					noteCount++;
				}
				// For drums, a note in a multi-note chord that has a NextNote is not tested for
				// SOLO_END.
				if (isDrums && note.ChordSize != 1 && note.NextNote != null)
				{
					continue;
				}
				if (note.IsSoloEnd)
				{
					if (noteCount != solo.NoteCount)
					{
						FretTiming trimmed = new FretTiming
						{
							StartTime = firstNote.Time,
							Length = note.Time + note.Length - firstNote.Time,
							NoteCount = noteCount,
							StartTick = firstNote.Tick,
							TickLength = (int)(note.Tick + note.TickLength - firstNote.Tick)
						};
						trimmed.EndTick = trimmed.StartTick + (uint)trimmed.TickLength;
						sections.Add(trimmed);
					}
					else
					{
						sections.Add(solo);
					}
					inSolo = false;
					break;
				}
			}
		}
		return sections;
	}
	/// <summary>
	/// Returns the notes with ticks from startTick to endTick inclusive and repairs solo flags at
	/// the cut edges. It stops at the first note past endTick, so the input must be in tick order.
	/// If the range starts inside a solo, the first included chord gets SOLO_BEGIN. If the range
	/// ends inside one, the last included chord gets SOLO_END. These flags change the shared Note
	/// objects, so the source list sees them too.
	/// </summary>
	public static List<Note> FilterNotesInRange(List<Note> notes, uint startTick, uint endTick)
	{
		List<Note> filtered = new List<Note>();
		bool inSolo = false;
		bool soloMarked = false;
		Note.ChordEnumerator chord;
		foreach (Note note in notes)
		{
			if (!inSolo && note.IsSoloBegin)
			{
				inSolo = true;
				soloMarked = false;
			}
			if (note.Tick > endTick)
			{
				break;
			}
			if (inSolo && note.IsSoloEnd)
			{
				inSolo = false;
			}
			if (note.Tick < startTick)
			{
				continue;
			}
			if (inSolo)
			{
				if (!soloMarked && !note.IsSoloBegin)
				{
					soloMarked = true;
					chord = note.Chord.GetEnumerator();
					while (chord.MoveNext())
					{
						chord.Current.Flags |= Note.NoteFlags.SOLO_BEGIN;
					}
				}
				if (note.IsSoloBegin)
				{
					soloMarked = true;
				}
				if (note.IsSoloEnd)
				{
					inSolo = false;
				}
			}
			filtered.Add(note);
		}
		if (filtered.Count > 0 && inSolo)
		{
			chord = filtered[filtered.Count - 1].Chord.GetEnumerator();
			while (chord.MoveNext())
			{
				chord.Current.Flags |= Note.NoteFlags.SOLO_END;
			}
		}
		return filtered;
	}
	/// <summary>
	/// Flags pairs of notes whose timing overlaps a sustain. For a note at 960 with TickLength 480
	/// (end 1440), a note at 1200 flags both. A zero-length note at 1440 also flags both, but a
	/// note at 1440 with TickLength 120 does not. Notes with zero Length, including short MIDI
	/// sustains, are not checked as the sustaining note.
	/// </summary>
	private static void MarkExtendedSustains(List<Note> notes)
	{
		for (int i = 0; i < notes.Count; i++)
		{
			Note note = notes[i];
			if (note.Length == 0f)
			{
				continue;
			}
			uint endTick = (uint)(note.Tick + note.TickLength);
			for (int j = i + 1; j < notes.Count; j++)
			{
				Note other = notes[j];
				if (other.Tick > endTick)
				{
					break;
				}
				if (other.Tick > note.Tick && other.Tick < endTick)
				{
					note.Flags |= Note.NoteFlags.EXTENDED_SUSTAIN;
					other.Flags |= Note.NoteFlags.EXTENDED_SUSTAIN;
				}
				else if (other.TickLength == 0 && other.Tick <= endTick)
				{
					note.Flags |= Note.NoteFlags.EXTENDED_SUSTAIN;
					other.Flags |= Note.NoteFlags.EXTENDED_SUSTAIN;
				}
			}
		}
	}
	/// <summary>
	/// Loads the phrase at the current index and its end tick; an index past the end leaves the
	/// state unchanged.
	/// </summary>
	private static void AdvanceStarPower(ref StarPowerState state)
	{
		if (state.currentStarpowerIndex <= state.spPhrases.Count - 1)
		{
			state.spPhrase = state.spPhrases[state.currentStarpowerIndex];
			state.spEnd = state.spPhrase.Tick + state.spPhrase.TickLength;
		}
	}

	/// <summary>
	/// DrumLanes and DrumFills stay null for non-drum tracks and for empty tracks.
	/// </summary>
	public struct LoadedTrack
	{
		public List<Note> Notes;

		public List<DrumLane> DrumLanes;

		public List<PlayerNetworkData> DrumFills;

		public NoteEvent CodaSection;
	}

	/// <summary>
	/// Cursor through the star power phrases, passed by ref so AdvanceStarPower can update it in
	/// place.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct StarPowerState
	{
		public int currentStarpowerIndex;

		public List<StarPowerPhrase> spPhrases;

		public StarPowerPhrase spPhrase;

		public uint spEnd;
	}
}
