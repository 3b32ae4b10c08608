/*
 * Holds one chart track's parsed data. SongTrack ties a chart, instrument and difficulty to lists
 * of notes and markers, which its constructor leaves empty. Articulations is a single note whose
 * derived properties read its pad colour and raw flags, and, through ChordParent, the chord it
 * belongs to. The remaining classes are plain records of tick and time ranges with no behaviour
 * beyond FretTiming.EndTime.
 */
using System.Collections.Generic;

/// <summary>The notes and markers of one instrument and difficulty of a chart.</summary>
public class SongTrack
{
    public readonly ChartData Chart;
    public readonly ChartData.Instrument Instrument;
    public readonly ChartData.DifficultyLevel Difficulty;
    /// <summary>
    /// The list fields are readonly references only; items can still be added to and removed from
    /// them.
    /// </summary>
    public readonly List<Articulations> Notes = new List<Articulations>();
    public readonly List<SongEvent> Events = new List<SongEvent>();
    public readonly List<FretTiming> SoloSections = new List<FretTiming>();
    public readonly List<StarPowerPhrase> StarPowerPhrases = new List<StarPowerPhrase>();
    public readonly List<SongMarker> FillMarkers = new List<SongMarker>();
    public readonly List<DrumLaneEvent> DrumLaneEvents = new List<DrumLaneEvent>();
    public readonly List<PhraseMarker> MixEvents = new List<PhraseMarker>();

    public SongTrack(ChartData chart, ChartData.Instrument instrument, ChartData.DifficultyLevel difficulty)
    {
        Chart = chart;
        Instrument = instrument;
        Difficulty = difficulty;
    }
}

/// <summary>One note of a chart track as the chart gives it: a fret or pad and its markers.</summary>
public class Articulations
{
    public enum ArticulationType
    {
        Strum,
        Hopo,
        Tap
    }

    /// <summary>
    /// Member order matters: Mask needs GREEN to ORANGE at values 0 to 4, and IsTom and IsCymbal
    /// test contiguous ranges, so inserting or reordering members changes their results.
    /// </summary>
    public enum PadColor
    {
        GREEN,
        RED,
        YELLOW,
        BLUE,
        ORANGE,
        OPEN,
        W1,
        W2,
        W3,
        B1,
        B2,
        B3,
        TOM_RED,
        TOM_YELLOW,
        TOM_BLUE,
        TOM_GREEN,
        CYM_YELLOW,
        CYM_BLUE,
        CYM_GREEN,
        KICK_ORANGE,
        DOUBLEKICK_ORANGE,
        FIVELANE_DRUM_GREEN
    }

    /// <summary>
    /// Each flag owns one bit, so a note can carry several at once; CYMBAL | ACCENT, for example,
    /// is 12.
    /// </summary>
    [System.Flags]
    public enum RawNoteFlags
    {
        NONE = 0,
        FORCED = 1,
        TAP = 2,
        CYMBAL = 4,
        ACCENT = 8,
        GHOST = 0x10,
        FLAM = 0x20,
        DISCO = 0x40,
        DISJOINT = 0x80
    }

    public PadColor Color;
    public RawNoteFlags Flags;
    public uint Tick;
    public uint TickLength;
    public float Time;
    /// <summary>Strum, HOPO or tap, as the chart and the natural HOPO rule make it.</summary>
    public ArticulationType Articulation;
    /// <summary>
    /// Mask, GetChord and IsChord all go through ChordParent, so it must be set before they are
    /// read; with a null parent they throw NullReferenceException.
    /// </summary>
    public Articulations ChordParent;
    public readonly List<Articulations> Chord = new List<Articulations>();

    /// <summary>The fret mask of the note's chord: bits 0 to 4 for green to orange, 0x20 for an open note.</summary>
    public int Mask
    {
        get
        {
            int mask = 0;
            // Open adds 0x20 and pads past ORANGE add nothing. A chord of GREEN and YELLOW gives 1
            // | 4 = 5, and GREEN with OPEN gives 0x21.
            foreach (Articulations note in ChordParent.Chord)
                mask |= note.Color == PadColor.OPEN ? 0x20 : note.Color <= PadColor.ORANGE ? 1 << (int)note.Color : 0;
            return mask;
        }
    }

    public IEnumerable<Articulations> GetChord() => ChordParent.Chord;
    public bool IsChord => ChordParent.Chord.Count > 1;
    public bool IsForced => (Flags & RawNoteFlags.FORCED) != 0;
    public bool IsTap => (Flags & RawNoteFlags.TAP) != 0;
    public bool IsDisco => (Flags & RawNoteFlags.DISCO) != 0;
    public bool IsFlam => (Flags & RawNoteFlags.FLAM) != 0;
    public bool IsAccent => (Flags & RawNoteFlags.ACCENT) != 0;
    public bool IsGhost => (Flags & RawNoteFlags.GHOST) != 0;
    public bool IsDisjoint => (Flags & RawNoteFlags.DISJOINT) != 0;
    /// <summary>
    /// True only for the three cymbal colours, values 16 to 18; IsTom likewise covers values 12 to
    /// 15.
    /// </summary>
    public bool IsCymbal => Color >= PadColor.CYM_YELLOW && Color <= PadColor.CYM_GREEN;
    public bool IsTom => Color >= PadColor.TOM_RED && Color <= PadColor.TOM_GREEN;
}

public class FretTiming
{
    public float StartTime;
    public float Length;
    public uint StartTick;
    public uint EndTick;
    public int TickLength;
    public int NoteCount;
    /// <summary>
    /// Computed on each read, so changing StartTime or Length moves it.
    /// </summary>
    public float EndTime => StartTime + Length;
}

public class StarPowerPhrase
{
    public uint Tick;
    public uint TickLength;
}

public class SongMarker
{
    public uint Tick;
    public uint TickLength;
    public float Time;
}

public class DrumLaneEvent
{
    public uint Tick;
    public uint TickLength;
    public bool IsDouble;
}

public class DrumLane
{
    public float Time;
    public float Length;
    public Note FirstNote;
    public Note SecondNote;
    public uint Tick;
    public int TickLength;
    public bool IsDouble;
}

public class PhraseMarker
{
    public uint Tick;
    public string Text;
    public int DifficultyIndex;
}
