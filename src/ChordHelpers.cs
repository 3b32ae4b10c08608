/*
 * Linear searches over a list of notes sorted by tick, each starting from an index the caller
 * passes. Most loops clamp a negative start to 0 and stop once ticks pass the target, which gives
 * the right answer only because the list is in tick order. Each method returns the note, its
 * index, -1 or null when nothing matches. FindNoteNear builds on FindClosestIndex.
 */
using System.Collections.Generic;

/// <summary>Searches over a tick-ordered list of notes, where the notes of a chord share a tick.</summary>
public static class ChordHelpers
{
    /// <summary>
    /// Scans forward from start and compares with ==. If that finds nothing, it falls back to
    /// List.IndexOf over the whole list, so a note that sits before start is still found, and -1
    /// means the note is nowhere in the list.
    /// </summary>
    public static int IndexOfNote<T>(List<T> notes, T note, int start) where T : Note
    {
        for (int i = start < 0 ? 0 : start; i < notes.Count; i++)
            if (notes[i] == note) return i;
        return notes.IndexOf(note);
    }

    /// <summary>
    /// Returns the first note whose tick is strictly greater than tick, which is the first note of
    /// the next chord.
    /// </summary>
    public static T FindNextChord<T>(List<T> notes, uint tick, int start) where T : Note
    {
        for (int i = start < 0 ? 0 : start; i < notes.Count; i++)
            if (notes[i].Tick > tick) return notes[i];
        return null;
    }

    public static T FindPreviousChord<T>(List<T> notes, uint tick, int start, bool includeSameTick) where T : Note
    {
        // A start at or past the end is pulled back to the last index. A negative start, or an
        // empty list, skips the loop and returns null.
        for (int i = start < notes.Count ? start : notes.Count - 1; i >= 0; i--)
            if (notes[i].Tick < tick || (includeSameTick && notes[i].Tick == tick)) return notes[i];
        return null;
    }

    public static T FindNextNote<T>(List<T> notes, uint tick, int start) where T : Note
    {
        // Only this search accepts a null list. It skips notes that are already resolved.
        if (notes == null) return null;
        for (int i = start < 0 ? 0 : start; i < notes.Count; i++)
            if (notes[i].Tick >= tick && !notes[i].IsResolved) return notes[i];
        return null;
    }

    public static int CountChordNotes<T>(List<T> notes, T note, int start) where T : Note
    {
        if (note == null) return 0;
        int count = 0;
        // Counting stops at the first note past the chord's tick. With ticks 0, 480, 480, 480, 960
        // and a note at 480, the count is 3.
        for (int i = start < 0 ? 0 : start; i < notes.Count && notes[i].Tick <= note.Tick; i++)
            if (notes[i].Tick == note.Tick) count++;
        return count;
    }

    public static int FindClosestIndex(List<Note> notes, uint tick, int start)
    {
        int closest = -1;
        long distance = long.MaxValue;
        for (int i = start < 0 ? 0 : start; i < notes.Count; i++)
        {
            // The tick is cast to long so that subtracting a larger uint cannot wrap around.
            long d = System.Math.Abs((long)notes[i].Tick - tick);
            // The strict < keeps the earlier index on a tie. For ticks 100, 200, 300 and tick 240
            // the distances are 140, 40 and 60. At 300 the distance is not smaller and the note
            // lies past the target, so the loop breaks and returns index 1.
            if (d < distance)
            {
                distance = d;
                closest = i;
            }
            else if (notes[i].Tick > tick) break;
        }
        return closest;
    }

    public static Note FindNoteNear(List<Note> notes, uint tick, uint minTick, uint maxTick, int start)
    {
        int index = FindClosestIndex(notes, tick, start);
        if (index == -1) return null;
        Note note = notes[index];
        // The closest note is rejected, rather than a farther one being tried, when it falls
        // outside [minTick, maxTick].
        return note.Tick >= minTick && note.Tick <= maxTick ? note : null;
    }

    public static int FindNextWithMask(List<Note> notes, uint tick, ushort mask, int start)
    {
        for (int i = start < 0 ? 0 : start; i < notes.Count; i++)
            if (notes[i].Tick > tick && (notes[i].FretMask & mask) != 0) return i;
        return -1;
    }

    public static int FindFirstAfter(List<Note> notes, uint tick, int start)
    {
        for (int i = start < 0 ? 0 : start; i < notes.Count; i++)
            if (notes[i].Tick >= tick) return i - 1 < start ? start : i - 1;
        return -1;
    }

    public static IEnumerable<(int, Note)> EnumerateRange(List<Note> notes, uint startTick, uint endTick, int start)
    {
        // Yields notes in [startTick, endTick). The loop ends at the first note at endTick or
        // later.
        for (int i = start < 0 ? 0 : start; i < notes.Count && notes[i].Tick < endTick; i++)
            if (notes[i].Tick >= startTick) yield return (i, notes[i]);
    }

    public static ushort GetChordBits(List<Note> notes, uint tick, int start)
    {
        ushort mask = 0;
        for (int i = start < 0 ? 0 : start; i < notes.Count && notes[i].Tick <= tick; i++)
            if (notes[i].Tick == tick) mask |= notes[i].FretMask;
        return mask;
    }

    public static IEnumerable<T> EnumerateLinked<T>(List<T> notes, uint tick, uint length, int start) where T : Note
    {
        // Yields the notes strictly after tick and before tick + length.
        for (int i = start < 0 ? 0 : start; i < notes.Count && notes[i].Tick < tick + length; i++)
            if (notes[i].Tick > tick) yield return notes[i];
    }
}

public static class TickSearch
{
    /// <summary>The index range [first, last) of the notes from startTick to endTick inclusive.</summary>
    public static (int, int) FindTickRange<T>(List<T> notes, uint startTick, uint endTick) where T : Articulations
    {
        int first = 0;
        while (first < notes.Count && notes[first].Tick < startTick) first++;
        // last starts at first, so if no note lies in the window the range is empty, with first
        // equal to last.
        int last = first;
        while (last < notes.Count && notes[last].Tick <= endTick) last++;
        return (first, last);
    }
}
