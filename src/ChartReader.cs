using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>Turns the lines of a .chart file into a ChartData; lines and sections the game does not use are skipped.</summary>
public static class ChartReader
{
    struct Entry
    {
        public uint Tick;
        public string Kind;
        public int Value;
        public uint Length;
        public string Text;
    }

    static readonly Dictionary<string, ChartData.Instrument> instruments = new Dictionary<string, ChartData.Instrument>
    {
        { "Single", ChartData.Instrument.Guitar },
        { "DoubleGuitar", ChartData.Instrument.GuitarCoop },
        { "DoubleBass", ChartData.Instrument.Bass },
        { "DoubleRhythm", ChartData.Instrument.Rhythm },
        { "Keyboard", ChartData.Instrument.Keys },
        { "Drums", ChartData.Instrument.Drums },
        { "GHLGuitar", ChartData.Instrument.GHLGuitar },
        { "GHLBass", ChartData.Instrument.GHLBass },
        { "GHLRhythm", ChartData.Instrument.GHLRhythm },
        { "GHLCoop", ChartData.Instrument.GHLGuitarCoop }
    };

    static readonly Regex linePattern = new Regex(@"^\s*(\d+)\s*=\s*(\w+)\s*(.*)$");
    /// <summary>
    /// Group 1 is the difficulty digit; the surrounding brackets are optional.
    /// </summary>
    static readonly Regex mixPattern = new Regex(@"^\[?mix[ _](\d)[ _]drums\d(\w*)\]?$");

    public static ChartData Read(string[] lines)
    {
        var chart = new ChartData();
        var sections = new Dictionary<string, List<Entry>>();
        string section = null;
        foreach (string raw in lines)
        {
            string line = raw.Trim();
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                section = line.Substring(1, line.Length - 2);
                // A repeated header replaces the entries gathered under that name so far.
                sections[section] = new List<Entry>();
                continue;
            }
            if (section == null || line == "{" || line == "}" || line.Length == 0) continue;
            // Song lines are key = value pairs, not tick lines. Only Resolution and Offset are
            // read, with surrounding quotes removed.
            if (section == "Song")
            {
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                string key = line.Substring(0, eq).Trim(), value = line.Substring(eq + 1).Trim().Trim('"');
                if (key == "Resolution") chart.Resolution = float.Parse(value, CultureInfo.InvariantCulture);
                else if (key == "Offset") chart.Offset = float.Parse(value, CultureInfo.InvariantCulture);
                continue;
            }
            Match match = linePattern.Match(line);
            if (match.Success) sections[section].Add(ParseEntry(match));
        }

        // Tempos are added first, in tick order, because events, notes and measures below all call
        // TickToTime.
        if (sections.TryGetValue("SyncTrack", out List<Entry> sync))
            foreach (Entry tempo in sync.Where(e => e.Kind == "B").OrderBy(e => e.Tick))
                chart.AddTempo(tempo.Tick, tempo.Value);
        if (sections.TryGetValue("Events", out List<Entry> events))
            ReadEvents(chart, events);
        foreach (var pair in sections)
            ReadTrack(chart, pair.Key, pair.Value);
        // Sustain ends count, so the measures cover the last held note. With no entries the value
        // is 0.
        uint lastTick = sections.Values.SelectMany(e => e).Select(e => e.Tick + e.Length).DefaultIfEmpty(0u).Max();
        // With no SyncTrack section, measures fall back to 4/4.
        BuildMeasures(chart, sync ?? new List<Entry>(), lastTick);
        return chart;
    }

    static Entry ParseEntry(Match match)
    {
        var entry = new Entry { Tick = uint.Parse(match.Groups[1].Value), Kind = match.Groups[2].Value };
        string rest = match.Groups[3].Value.Trim();
        if (entry.Kind == "E")
        {
            entry.Text = rest.Trim('"');
            return entry;
        }
        string[] values = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A missing value or length reads as 0.
        entry.Value = values.Length > 0 ? int.Parse(values[0], CultureInfo.InvariantCulture) : 0;
        entry.Length = values.Length > 1 ? uint.Parse(values[1], CultureInfo.InvariantCulture) : 0;
        return entry;
    }

    static void ReadEvents(ChartData chart, List<Entry> events)
    {
        foreach (Entry e in events.Where(e => e.Kind == "E").OrderBy(e => e.Tick))
        {
            if (e.Text.StartsWith("section "))
                chart.Sections.Add(new SectionMarker { Tick = e.Tick, Time = chart.TickToTime(e.Tick), Name = e.Text.Substring(8) });
            else if (e.Text == "end")
                chart.Sections.Add(new SectionMarker { Tick = e.Tick, Time = chart.TickToTime(e.Tick), Name = "_endofsong" });
            else if (e.Text.StartsWith("lyric "))
                chart.VocalEvents.Add(new TrackEvent { Type = TrackEvent.TrackEventType.LyricText, Tick = e.Tick, Text = e.Text.Substring(6) });
            else if (e.Text == "phrase_start")
                chart.VocalEvents.Add(new TrackEvent { Type = TrackEvent.TrackEventType.PhraseStart, Tick = e.Tick });
            else if (e.Text == "phrase_end")
                chart.VocalEvents.Add(new TrackEvent { Type = TrackEvent.TrackEventType.PhraseEnd, Tick = e.Tick });
            else if (e.Text == "coda")
                chart.CodaEvent = new SongEvent { Tick = e.Tick, Text = e.Text };
        }
    }

    static void ReadTrack(ChartData chart, string name, List<Entry> entries)
    {
        string[] difficulties = { "Easy", "Medium", "Hard", "Expert" };
        int difficulty = Array.FindIndex(difficulties, d => name.StartsWith(d));
        // "ExpertSingle" gives index 3 and suffix "Single". The index is cast straight to
        // DifficultyLevel, so this array's order must match that enum.
        if (difficulty < 0 || !instruments.TryGetValue(name.Substring(difficulties[difficulty].Length), out ChartData.Instrument instrument))
            return;
        SongTrack track = chart.GetTrack(instrument, (ChartData.DifficultyLevel)difficulty);
        uint previousTick = 0;
        int previousMask = -1;
        // GroupBy keeps first-appearance order, so ticks are visited in ascending order.
        foreach (var tick in entries.OrderBy(e => e.Tick).GroupBy(e => e.Tick))
        {
            foreach (Entry e in tick)
            {
                if (e.Kind == "S" && e.Value == 2)
                    track.StarPowerPhrases.Add(new StarPowerPhrase { Tick = e.Tick, TickLength = e.Length });
                else if (e.Kind == "S" && e.Value == 64)
                    track.FillMarkers.Add(new SongMarker { Tick = e.Tick, TickLength = e.Length, Time = chart.TickToTime(e.Tick) });
                else if (e.Kind == "S" && (e.Value == 65 || e.Value == 66))
                    track.DrumLaneEvents.Add(new DrumLaneEvent { Tick = e.Tick, TickLength = e.Length, IsDouble = e.Value == 66 });
                else if (e.Kind == "E" && mixPattern.Match(e.Text) is Match mix && mix.Success)
                    track.MixEvents.Add(new PhraseMarker { Tick = e.Tick, Text = e.Text.Trim('[', ']'), DifficultyIndex = int.Parse(mix.Groups[1].Value) });
                else if (e.Kind == "E")
                    track.Events.Add(new SongEvent { Tick = e.Tick, Text = e.Text });
            }
            List<Entry> notes = tick.Where(e => e.Kind == "N").ToList();
            if (notes.Count == 0) continue;
            if (instrument == ChartData.Instrument.Drums)
                AddDrumNotes(chart, track, tick.Key, notes);
            else
            {
                // Relies on the GHL instruments being declared after the five-fret ones in
                // Instrument.
                int mask = AddFretNotes(chart, track, tick.Key, notes, instrument >= ChartData.Instrument.GHLGuitar, previousTick, previousMask);
                // A tick whose notes are all markers or unknown values returns mask 0. It leaves
                // the previous tick and mask untouched, so it does not break HOPO detection.
                if (mask != 0)
                {
                    previousTick = tick.Key;
                    previousMask = mask;
                }
            }
        }
    }

    /// <summary>Five- and six-fret notes: chords share a parent, sustains of other lengths make disjoint chords;
    /// a single note close enough after a different one is a natural HOPO, the forced marker flips it, the tap marker makes a tap.</summary>
    static int AddFretNotes(ChartData chart, SongTrack track, uint tick, List<Entry> notes, bool sixFret, uint previousTick, int previousMask)
    {
        // Values 5 and 6 anywhere at the tick apply to every fret there. They map to no color
        // themselves.
        bool forced = notes.Any(n => n.Value == 5), tap = notes.Any(n => n.Value == 6);
        var frets = new List<(Articulations.PadColor color, uint length)>();
        foreach (Entry n in notes)
        {
            Articulations.PadColor? color = sixFret ? SixFretColor(n.Value) : FiveFretColor(n.Value);
            if (color != null) frets.Add((color.Value, n.Length));
        }
        if (frets.Count == 0) return 0;
        // One bit per color, so two ticks with the same chord give equal masks.
        int mask = frets.Aggregate(0, (m, f) => m | 1 << (int)f.color);
        // Scales 65 ticks at resolution 192. For example, resolution 480 gives 162 ticks, since
        // the fraction is dropped.
        int hopoThreshold = (int)(65f / 192f * chart.Resolution);
        // A single note is a natural HOPO only when a fretted tick came before it, it lies within
        // the threshold and its colors differ from that tick's. Repeating the same note therefore
        // stays a strum.
        bool natural = frets.Count == 1 && previousMask != -1 && tick - previousTick <= hopoThreshold && mask != previousMask;
        // Tap outranks everything else. The forced marker inverts the natural result rather than
        // always forcing a HOPO.
        Articulations.ArticulationType type = tap ? Articulations.ArticulationType.Tap
            : natural != forced ? Articulations.ArticulationType.Hopo : Articulations.ArticulationType.Strum;
        // Frets with different sustain lengths form separate chords, each with its own parent. All
        // of them are flagged DISJOINT when there is more than one length.
        var groups = frets.GroupBy(f => f.length).ToList();
        foreach (var group in groups)
        {
            Articulations parent = null;
            foreach (var fret in group)
            {
                var note = new Articulations
                {
                    Color = fret.color,
                    Tick = tick,
                    TickLength = fret.length,
                    Time = chart.TickToTime(tick),
                    Articulation = type,
                    Flags = (forced ? Articulations.RawNoteFlags.FORCED : 0) | (tap ? Articulations.RawNoteFlags.TAP : 0)
                        | (groups.Count > 1 ? Articulations.RawNoteFlags.DISJOINT : 0)
                };
                // The first fret of each length group becomes the parent and is added to its own
                // Chord.
                parent = parent ?? note;
                note.ChordParent = parent;
                parent.Chord.Add(note);
                track.Notes.Add(note);
            }
        }
        return mask;
    }

    static Articulations.PadColor? FiveFretColor(int value)
    {
        // Relies on PadColor values 0-4 being the five fret colors.
        if (value >= 0 && value <= 4) return (Articulations.PadColor)value;
        return value == 7 ? Articulations.PadColor.OPEN : (Articulations.PadColor?)null;
    }

    static Articulations.PadColor? SixFretColor(int value)
    {
        switch (value)
        {
            case 0: return Articulations.PadColor.W1;
            case 1: return Articulations.PadColor.W2;
            case 2: return Articulations.PadColor.W3;
            case 3: return Articulations.PadColor.B1;
            case 4: return Articulations.PadColor.B2;
            case 8: return Articulations.PadColor.B3;
            case 7: return Articulations.PadColor.OPEN;
            default: return null;
        }
    }

    /// <summary>Drum pads: each pad is a note of its own, linked as a disjoint chord with the others at its tick;
    /// N 66-68 make yellow, blue and green cymbals, N 34-38 accents, N 40-44 ghosts, N 109 a flam.</summary>
    static void AddDrumNotes(ChartData chart, SongTrack track, uint tick, List<Entry> notes)
    {
        // Cymbal, accent, ghost and flam markers are looked up across every value at the tick.
        // DrumColor returns null for those marker values, so they make no notes themselves.
        var values = new HashSet<int>(notes.Select(n => n.Value));
        var pads = new List<Articulations>();
        foreach (Entry n in notes)
        {
            Articulations.PadColor? color = DrumColor(n.Value, values);
            if (color == null) continue;
            // Double kick (32) counts as pad 0, so it shares the kick's accent value 33 and ghost
            // value 39. Red (1), for instance, uses 34 and 40.
            int pad = n.Value == 32 ? 0 : n.Value;
            var note = new Articulations
            {
                Color = color.Value,
                Tick = tick,
                TickLength = n.Length,
                Time = chart.TickToTime(tick),
                Articulation = Articulations.ArticulationType.Strum,
                Flags = (values.Contains(33 + pad) ? Articulations.RawNoteFlags.ACCENT : 0)
                    | (values.Contains(39 + pad) ? Articulations.RawNoteFlags.GHOST : 0)
                    | (values.Contains(109) ? Articulations.RawNoteFlags.FLAM : 0)
            };
            // Each drum pad is the parent of its own one-note chord.
            note.ChordParent = note;
            note.Chord.Add(note);
            pads.Add(note);
        }
        foreach (Articulations pad in pads)
        {
            if (pads.Count > 1) pad.Flags |= Articulations.RawNoteFlags.DISJOINT;
            track.Notes.Add(pad);
        }
    }

    static Articulations.PadColor? DrumColor(int value, HashSet<int> values)
    {
        switch (value)
        {
            case 0: return Articulations.PadColor.KICK_ORANGE;
            case 32: return Articulations.PadColor.DOUBLEKICK_ORANGE;
            case 1: return Articulations.PadColor.TOM_RED;
            case 2: return values.Contains(66) ? Articulations.PadColor.CYM_YELLOW : Articulations.PadColor.TOM_YELLOW;
            case 3: return values.Contains(67) ? Articulations.PadColor.CYM_BLUE : Articulations.PadColor.TOM_BLUE;
            case 4: return values.Contains(68) ? Articulations.PadColor.CYM_GREEN : Articulations.PadColor.TOM_GREEN;
            case 5: return Articulations.PadColor.FIVELANE_DRUM_GREEN;
            default: return null;
        }
    }

    /// <summary>The start time of every measure up to the chart's last tick, by the time signatures.</summary>
    static void BuildMeasures(ChartData chart, List<Entry> sync, uint lastTick)
    {
        var signatures = sync.Where(e => e.Kind == "TS").OrderBy(e => e.Tick).ToList();
        uint tick = 0;
        while (tick <= lastTick)
        {
            chart.BeatMap.MeasureTimes.Add(chart.TickToTime(tick));
            // A default Entry has a null Kind, which marks that no signature starts at or before
            // this tick.
            Entry signature = signatures.LastOrDefault(s => s.Tick <= tick);
            int numerator = signature.Kind == null ? 4 : signature.Value;
            // The stored denominator is a power-of-two exponent: 3 means 8. At resolution 192, a
            // 6/8 measure is 192*6*4/8 = 576 ticks.
            int denominator = signature.Kind == null || signature.Length == 0 ? 4 : 1 << (int)signature.Length;
            tick += (uint)(chart.Resolution * numerator * 4 / denominator);
        }
        // Adds the first measure start beyond the last tick, so the final measure also has an end
        // time.
        chart.BeatMap.MeasureTimes.Add(chart.TickToTime(tick));
    }
}
