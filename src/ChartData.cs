using System;
using System.Collections.Generic;
using System.IO;

/// <summary>A song's chart: resolution, tempo map, events and one track per instrument and difficulty.</summary>
public class ChartData
{
    public enum Instrument
    {
        Guitar,
        GuitarCoop,
        Bass,
        Rhythm,
        Keys,
        Drums,
        ProDrums,
        GHLGuitar,
        GHLBass,
        GHLRhythm,
        GHLGuitarCoop,
        Vocals,
        Crowd,
        None
    }

    public enum DifficultyLevel
    {
        Easy,
        Medium,
        Hard,
        Expert
    }

    /// <summary>
    /// Ticks per beat. SecondsPerTick divides a beat's length by this value.
    /// </summary>
    public float Resolution = TimingConstants.DefaultResolution;
    public float Offset;
    public readonly BeatMap BeatMap = new BeatMap();
    public readonly List<SectionMarker> Sections = new List<SectionMarker>();
    public readonly List<TrackEvent> VocalEvents = new List<TrackEvent>();
    public SongEvent CodaEvent;
    readonly List<TempoChange> tempos = new List<TempoChange>();
    readonly Dictionary<(Instrument, DifficultyLevel), SongTrack> tracks = new Dictionary<(Instrument, DifficultyLevel), SongTrack>();

    struct TempoChange
    {
        public uint Tick;
        public double Time;
        public double SecondsPerTick;
    }

    public SongTrack GetTrack(Instrument instrument, DifficultyLevel difficulty)
    {
        // The first request for a pair creates an empty track and caches it, so later calls return
        // the same one.
        if (!tracks.TryGetValue((instrument, difficulty), out SongTrack track))
            tracks[(instrument, difficulty)] = track = new SongTrack(this, instrument, difficulty);
        return track;
    }

    public float TickToTime(uint tick)
    {
        // Uses the last tempo at or before the tick. The tick must not be below the first tempo's
        // tick, or the unsigned subtraction below wraps.
        TempoChange tempo = TempoAt(t => t.Tick <= tick);
        // At 120 bpm and resolution 192 a tick lasts 60 / 120 / 192 ≈ 0.0026 s. Tick 384 after a
        // tempo at tick 0 is therefore 1 s, plus Offset.
        return (float)(tempo.Time + (tick - tempo.Tick) * tempo.SecondsPerTick + Offset);
    }

    public uint TimeToTick(float time, bool round)
    {
        double songTime = time - Offset;
        TempoChange tempo = TempoAt(t => t.Time <= songTime);
        double ticks = tempo.Tick + (songTime - tempo.Time) / tempo.SecondsPerTick;
        // Times before the first tempo, or before Offset, come out as tick 0.
        if (ticks < 0) return 0;
        return (uint)(round ? Math.Round(ticks) : Math.Floor(ticks));
    }

    public float TimeBetween(uint startTick, uint endTick) => TickToTime(endTick) - TickToTime(startTick);

    TempoChange TempoAt(Func<TempoChange, bool> before)
    {
        // With no tempo given, 120 bpm at tick 0 is added to the list, so even a read changes the
        // tempo map.
        if (tempos.Count == 0) AddTempo(0, 120000);
        TempoChange result = tempos[0];
        foreach (TempoChange tempo in tempos)
        {
            // Stops at the first change that fails, so the list must be in tick order. The first
            // entry is returned even when it fails.
            if (!before(tempo)) break;
            result = tempo;
        }
        return result;
    }

    /// <summary>Adds a tempo change in thousandths of a beat per minute, in tick order.</summary>
    public void AddTempo(uint tick, int milliBpm)
    {
        // Each start time builds on the previous change, so changes must be added in increasing
        // tick order.
        double time = tempos.Count == 0 ? 0 : tempos[tempos.Count - 1].Time + (tick - tempos[tempos.Count - 1].Tick) * tempos[tempos.Count - 1].SecondsPerTick;
        // Uses Resolution as it is at this call, so Resolution must be set before any tempo is
        // added.
        tempos.Add(new TempoChange { Tick = tick, Time = time, SecondsPerTick = 60000.0 / milliBpm / Resolution });
    }

    /// <summary>Reads a .chart file: [Song], [SyncTrack], [Events] and one section per instrument and difficulty.</summary>
    public static ChartData Load(string path) => ChartReader.Read(File.ReadAllLines(path));
}

public class BeatMap
{
    public readonly List<float> MeasureTimes = new List<float>();
}

public class SectionMarker
{
    public uint Tick;
    public float Time;
    public string Name;
}

public class TrackEvent
{
    public enum TrackEventType
    {
        LyricText,
        PhraseStart,
        PhraseEnd
    }

    public TrackEventType Type;
    public uint Tick;
    public string Text;
}

public class SongEvent
{
    public uint Tick;
    public string Text;
}

public class Lyric
{
    public string Text;
    public double StartTime;
    public double EndTime;
}

public static class TimingConstants
{
    public const float DefaultResolution = 192f;
}
