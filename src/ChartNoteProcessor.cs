/*
 * Rewrites chart note lists in place: it sets articulations, remaps or randomizes lane bit masks,
 * inserts flam copies for drums, adds extra chord frets, and removes notes whose FretMask holds
 * the marker values 256 or 128 while splicing their PreviousNote/NextNote links around them. Every
 * public method mutates the given list and its Note objects directly and returns nothing. Lane
 * masks are ushort bit sets, and EncodeFlagBits/DecodeFlagBits fold bits 4-6 onto bits 1-3 so that
 * paired lanes compare as one. Randomization reseeds UnityEngine.Random from the current song's
 * checksum, so the same checksum and notes give the same layout.
 */
using System.Collections.Generic;
using StrikeCore;
using UnityEngine;
using Random = UnityEngine.Random;

public static class ChartNoteProcessor
{
    /// <summary>
    /// Gives the FretMask value that marks an open or kick note for the instrument: the Open fret
    /// flag for both guitar families, and both kick pads combined for drums. Unlisted instruments
    /// get 0, which makes the open-note skip test in RandomizeNoteMasks match nothing.
    /// </summary>
    static ushort GetOpenStrumMask(Instrument instrument)
    {
        switch (instrument)
        {
            case Instrument.GHLGuitar:
            case Instrument.GHLBass:
            case Instrument.GHLRhythm:
            case Instrument.GHLCoop:

                return (ushort)Note.FretFlags.Open;

            case Instrument.Lead:
            case Instrument.Bass:
            case Instrument.Rhythm:
            case Instrument.GuitarCoop:
            case Instrument.Keyboard:

                return (ushort)Note.FretFlags.Open;

            case Instrument.Drums:
            case Instrument.ProDrums:

                return (ushort)(Note.DrumPads.KickOrange | Note.DrumPads.DoubleKickOrange);

            default:
                return 0;
        }
    }

    /// <summary>
    /// Only notes whose IsHopo() is true become Tap; all other notes keep their articulation. Drum
    /// lists return untouched, as they do in the other Apply methods.
    /// </summary>
    public static void ApplyTapArticulation(List<Note> notes, Instrument instrument)
    {
        if (instrument == Instrument.Drums || instrument == Instrument.ProDrums) return;

        foreach (var n in notes)
        {
            if (n.IsHopo())
            {
                n.Articulation = Articulations.ArticulationType.Tap;
            }
        }
    }

    public static void ApplyStrumArticulation(List<Note> notes, Instrument instrument)
    {
        if (instrument == Instrument.Drums || instrument == Instrument.ProDrums) return;
        foreach (var n in notes)
        {
            n.Articulation = Articulations.ArticulationType.Strum;
        }
    }

    public static void ApplyHopoArticulation(List<Note> notes, Instrument instrument)
    {
        if (instrument == Instrument.Drums || instrument == Instrument.ProDrums) return;
        foreach (var n in notes)
        {
            n.Articulation = Articulations.ArticulationType.Hopo;
        }
    }

    /// <summary>
    /// Unlike ApplyTapArticulation, this marks every note Tap regardless of its HOPO state.
    /// </summary>
    public static void ApplyTapArticulationDirect(List<Note> notes, Instrument instrument)
    {
        if (instrument == Instrument.Drums || instrument == Instrument.ProDrums) return;
        foreach (var n in notes)
        {
            n.Articulation = Articulations.ArticulationType.Tap;
        }
    }

    public static void ShiftFlagsRight(List<Note> notes, Instrument instrument)
    {
        for (var i = 0; i < notes.Count; i++)
        {
            // 112 is bits 4-6 (16+32+64); any of them being set shifts the whole mask down three
            // places, so 32 becomes 4 and 48 becomes 6, while low bits in such a mask fall off (33
            // becomes 4).
            if ((notes[i].FretMask & 112) != 0)
            {
                notes[i].FretMask >>= 3;
            }
        }
    }

    public static void ClearFlagBits(List<Note> notes, Instrument instrument)
    {
        // Every flag except FORCED and TAP survives the AND below.
        var keptFlags = ~(Note.NoteFlags.FORCED | Note.NoteFlags.TAP);
        for (var i = 0; i < notes.Count; i++)
        {
            notes[i].Flags &= keptFlags;
        }
    }

    /// <summary>
    /// Only masks exactly 2 or 32 are changed; each becomes a neighbouring lane chosen by the
    /// ChordMask bits. For example, FretMask 2 with ChordMask 36 has bit 4 set, so it becomes 1;
    /// with ChordMask 2 it becomes 4.
    /// </summary>
    public static void ResolveSustainStates(List<Note> notes, Instrument instrument)
    {
        for (var i = 0; i < notes.Count; i++)
        {
            switch (notes[i].FretMask)
            {
                case 2:
                    if ((notes[i].ChordMask & 4) != 0 || (notes[i].ChordMask & 32) != 0)
                        notes[i].FretMask = 1;
                    else
                        notes[i].FretMask = 4;

                    break;
                case 32:
                    if ((notes[i].ChordMask & 8) != 0 || (notes[i].ChordMask & 64) != 0)
                        notes[i].FretMask = 16;
                    else
                        notes[i].FretMask = 64;

                    break;
            }
        }
    }

    /// <summary>
    /// Runs only when forceResolve is set or at least one note has FretMask exactly 512; otherwise
    /// the list is left as it is.
    /// </summary>
    public static void ResolveSustainFlags(List<Note> notes, Instrument instrument, bool forceResolve = false)
    {
        var shouldResolve = forceResolve;
        for (var i = 0; i < notes.Count; i++)
        {
            if (notes[i].FretMask == 512)
            {
                shouldResolve = true;
                break;
            }
        }

        if (!shouldResolve)
            return;

        // The shift must come first because the switch below reads the shifted values: an original
        // 16 shifts to 2 and then maps to 16, an original 64 shifts to 8 and maps to 64, and an
        // original 32 shifts to 4 and stays 4. Masks 512 and 2 have none of bits 4-6, so they
        // reach the switch unshifted.
        ShiftFlagsRight(notes, instrument);

        for (var i = 0; i < notes.Count; i++)
        {
            switch (notes[i].FretMask)
            {
                case 3:
                    break;
                case 8:
                    notes[i].FretMask = 64;
                    break;
                case 4:
                    notes[i].FretMask = 4;
                    break;
                case 2:
                    notes[i].FretMask = 16;
                    break;
                case 1:
                    notes[i].FretMask = 1;
                    break;
                // Mask 512 resolves to 4 when ChordMask holds 8 or 64, otherwise to 8.
                case 512:
                    if ((notes[i].ChordMask & 8) != 0 || (notes[i].ChordMask & 64) != 0)
                        notes[i].FretMask = 4;
                    else
                        notes[i].FretMask = 8;

                    break;
            }
        }
    }

    /// <summary>
    /// Affects only notes carrying DRUMS_DISCO: mask 1 becomes 16, and 2 or 16 becomes 1. The loop
    /// visits each index once, so a note changed from 1 to 16 is not changed back.
    /// </summary>
    public static void ApplyDrumsDiscoFlag(List<Note> notes)
    {
        for (var i = 0; i < notes.Count; i++)
        {
            if ((notes[i].Flags & Note.NoteFlags.DRUMS_DISCO) == 0)
                continue;

            switch (notes[i].FretMask)
            {
                case 1:
                    notes[i].FretMask = 16;
                    break;
                case 2:
                case 16:
                    notes[i].FretMask = 1;
                    break;
            }
        }
    }

    /// <summary>
    /// For each eligible flam note, marks the original as a disjoint extended-sustain chord,
    /// inserts a copy without DRUMS_FLAM right after it on the paired lane, and links the two
    /// through NextNote/PreviousNote. playerData must hold one entry for each flam carrying
    /// DRUM_ACTIVATION, since those copies are assigned to consecutive entries.
    /// </summary>
    public static void InsertFlamNotes(List<Note> notes, List<PlayerNetworkData> playerData)
    {
        var inserted = new Dictionary<int, bool>(500);
        var activationIndex = 0;

        for (var i = 0; i < notes.Count; i++)
        {
            // Notes using bits 128 or 256 (384) are not flammed.
            if (inserted.ContainsKey(i) || (notes[i].Flags & Note.NoteFlags.DRUMS_FLAM) == 0 ||
                (notes[i].FretMask & 384) != 0)
                continue;

            // Chords qualify only with at most two members and a ChordMask touching bits 128 or
            // 256.
            if (notes[i].IsChord && !(notes[i].ChordSize <= 2 && (notes[i].ChordMask & 384) != 0))
                continue;

            notes[i].Flags |= Note.NoteFlags.CHORD | Note.NoteFlags.DISJOINT | Note.NoteFlags.EXTENDED_SUSTAIN;

            var flamNote = new Note(notes[i]);
            flamNote.Flags &= ~Note.NoteFlags.DRUMS_FLAM;

            // Activation moves from the original to the copy, so the second hit of the flam is the
            // one recorded in playerData.
            if ((notes[i].Flags & Note.NoteFlags.DRUM_ACTIVATION) != 0)
            {
                notes[i].Flags &= ~Note.NoteFlags.DRUM_ACTIVATION;
                flamNote.Flags |= Note.NoteFlags.DRUM_ACTIVATION;
                playerData[activationIndex].ActivationNote = flamNote;
                activationIndex++;
            }

            // The copy takes the next lane up: 1 to 2, 2 to 4, 16 to 32, 32 to 64. For 4 and 8 the
            // pair becomes 4/8, and for 64 it becomes 32/64. Any other mask reaches continue, so
            // no copy is inserted, though the flag changes above stay on the original.
            switch (notes[i].FretMask)
            {
                case 1:
                    flamNote.FretMask = 2;
                    break;
                case 2:
                    flamNote.FretMask = 4;
                    break;
                case 4:
                    notes[i].FretMask = 4;
                    flamNote.FretMask = 8;
                    break;
                case 8:
                    notes[i].FretMask = 4;
                    flamNote.FretMask = 8;
                    break;
                case 16:
                    flamNote.FretMask = 32;
                    break;
                case 32:
                    flamNote.FretMask = 64;
                    break;
                case 64:
                    notes[i].FretMask = 32;
                    flamNote.FretMask = 64;
                    break;
                default:
                    continue;
            }

            notes[i].NextNote = flamNote;
            flamNote.PreviousNote = notes[i];
            // Inserting at i+1 and then advancing i skips over the copy, so it is never examined
            // as a flam candidate itself.
            notes.Insert(i + 1, flamNote);
            inserted[i + 1] = true;
            i++;
        }
    }

    /// <summary>
    /// Notes with FretMask exactly 256 are spliced out of the doubly linked chain and then dropped.
    /// With A-B-C-D where B and C are removed, B sets A.Next to C, then C sets A.Next to D and
    /// D.Previous to A, so runs of removed notes still relink correctly.
    /// </summary>
    public static void RemoveMarkedNotes(List<Note> notes, Instrument instrument)
    {
        for (var i = 0; i < notes.Count; i++)
        {
            if (notes[i].FretMask != 256)
                continue;

            if (notes[i].PreviousNote != null)
                notes[i].PreviousNote.NextNote = notes[i].NextNote;
            if (notes[i].NextNote != null)
                notes[i].NextNote.PreviousNote = notes[i].PreviousNote;

            // Nulling keeps the indexes stable during the loop; RemoveAll compacts the list once
            // afterwards.
            notes[i] = null;
        }

        notes.RemoveAll(n => n == null);
    }

    /// <summary>
    /// Relabels marker 256 as 128 without removing anything; the RemoveAll call drops only null
    /// entries already in the list. A following RemoveUnlinkedNotes pass then removes these notes
    /// together with those already at 128.
    /// </summary>
    public static void RemoveUnusedNotes(List<Note> notes, Instrument instrument)
    {
        for (var i = 0; i < notes.Count; i++)
        {
            if (notes[i].FretMask == 256)
                notes[i].FretMask = 128;
        }

        notes.RemoveAll(n => n == null);
    }

    /// <summary>
    /// Same splice-and-remove as RemoveMarkedNotes, but it targets FretMask 128.
    /// </summary>
    public static void RemoveUnlinkedNotes(List<Note> notes, Instrument instrument)
    {
        for (var i = 0; i < notes.Count; i++)
        {
            var note = notes[i];
            if (note.FretMask != 128)
                continue;

            if (note.PreviousNote != null)
                note.PreviousNote.NextNote = note.NextNote;
            if (note.NextNote != null)
                note.NextNote.PreviousNote = note.PreviousNote;

            notes[i] = null;
        }

        notes.RemoveAll(n => n == null);
    }

    /// <summary>
    /// Keeps the first note at each tick and drops any later note whose tick equals the previously
    /// kept one, so duplicates are caught only when they sit next to each other. For ticks 0, 0,
    /// 480 the second note is dropped. Each surviving note gets FretMask 128 and loses both links.
    /// </summary>
    public static void RemoveDuplicateTimes(List<Note> notes, Instrument instrument)
    {
        var lastTick = 0U;
        for (var i = 0; i < notes.Count; i++)
        {
            var note = notes[i];
            // The i != 0 test stops a first note at tick 0 from matching the initial lastTick of 0
            // and being dropped.
            if (lastTick == note.Tick && i != 0)
            {
                notes[i] = null;
                continue;
            }

            lastTick = note.Tick;
            if (note.FretMask != 128)
                note.FretMask = 128;
            if (note.NextNote != null)
                note.NextNote = null;
            if (note.PreviousNote != null)
                note.PreviousNote = null;
        }

        notes.RemoveAll(n => n == null);
    }

    /// <summary>
    /// Unlike the Apply methods this does not skip drums: every note gets the instrument's open or
    /// kick mask and Strum articulation, or mask 0 for unlisted instruments.
    /// </summary>
    public static void AssignStrumMasks(List<Note> notes, Instrument instrument)
    {
        var mask = GetOpenStrumMask(instrument);
        foreach (var n in notes)
        {
            n.FretMask = mask;
            n.Articulation = Articulations.ArticulationType.Strum;
        }
    }

    /// <summary>
    /// Draws positions in [0, range) with UnityEngine.Random until len distinct bits are set,
    /// rejecting repeats, so len must not exceed roll.range. With len 2 and range 5, draws 3, 3, 0
    /// give 8, then a rejected repeat, then 9.
    /// </summary>
    static ushort RandomMask(int len, ref RollState roll)
    {
        ushort usedBits = 0;

        var picked = 0;
        while (picked < len)
        {
            var bitPos = Random.Range(0, roll.range);
            var bit = (ushort)(1 << bitPos);

            if ((usedBits & bit) == 0)
            {
                usedBits |= bit;
                picked++;
            }
        }

        return usedBits;
    }

    /// <summary>
    /// Gives each note a random lane set of the same size as its current FretMask. Guitar notes
    /// avoid repeating the previous note's mask; drum notes avoid lanes already used at the same
    /// tick and reuse the previous chord's layout when the raw ChordMask pattern repeats.
    /// </summary>
    public static void RandomizeNoteMasks(List<Note> notes, Instrument instrument)
    {
        RollState roll;

        // The seed is the sum of the checksum's character codes, which makes the draws repeatable
        // for one song; InitState replaces UnityEngine.Random's global state for every other user
        // as well.
        var seed = 0;
        var checksum = GlobalVariables.Instance.CurrentSong.checksumString;
        for (var i = 0; i < checksum.Length; i++)
        {
            seed += checksum[i];
        }

        ushort previousMask = 0;
        ushort currentRaw = 0;
        ushort previousRaw = 0;
        var lastTick = 0U;
        ushort chordMask = 0;

        Random.InitState(seed);

        var isDrums = instrument == Instrument.ProDrums || instrument == Instrument.Drums;

        // range is the lane count per family (6, 5, 7 or 4), which RandomMask draws from; unlisted
        // instruments keep 0.
        roll.range = 0;
        switch (instrument)
        {
            case Instrument.GHLGuitar:
            case Instrument.GHLBass:
            case Instrument.GHLRhythm:
            case Instrument.GHLCoop:
                roll.range = 6;
                break;
            case Instrument.Lead:
            case Instrument.Bass:
            case Instrument.Rhythm:
            case Instrument.GuitarCoop:
            case Instrument.Keyboard:
                roll.range = 5;
                break;
            case Instrument.ProDrums:
                roll.range = 7;
                break;
            case Instrument.Drums:
                roll.range = 4;
                break;
        }

        // All lanes set at once, e.g. 31 when range is 5; guitar notes already using every lane
        // are left alone below.
        var mask = (ushort)((1 << roll.range) - 1);

        var noteMask = GetOpenStrumMask(instrument);

        foreach (var note in notes)
        {
            // Open or kick notes keep their mask.
            if ((note.FretMask & noteMask) != 0)
                continue;

            if (!isDrums && (note.IsExtendedSustain || note.FretMask == mask))
                continue;

            var bitCount = ColorConverter.CountBits(note.FretMask);
            ushort newMask = 0;
            // rawFrets is the low seven bits of the chart's ChordMask; the drum branch compares it
            // with the previous chord's pattern.
            var rawFrets = (ushort)(note.ChordMask & 127);

            // For a repeated drum pattern, index counts how many entries of GetFretBits(rawFrets)
            // come before the one equal to this note's FretMask, and that index picks the matching
            // bit of previousMask, so the repeated chord reuses the earlier random layout.
            if (isDrums && previousRaw != 0 && previousRaw == rawFrets)
            {
                var index = 0;
                foreach (var fret in ColorConverter.GetFretBits(rawFrets))
                {
                    if (fret == note.FretMask)
                    {
                        newMask = ColorConverter.SelectBit(previousMask, index);
                        break;
                    }

                    index++;
                }
            }
            else
            {
                while (true)
                {
                    newMask = RandomMask(bitCount, ref roll);
                    // Guitar: a mask equal to the previous note's is redrawn, so consecutive notes
                    // differ.
                    if (!isDrums && previousMask == newMask)
                        continue;

                    // Drums: a mask is redrawn while it overlaps the tick's chordMask after
                    // NormalizeFlagBits, which treats 2/16, 4/32 and 8/64 as one lane; a chord
                    // already holding 32 therefore rejects both 4 and 32.
                    if (!isDrums || (newMask & NormalizeFlagBits(chordMask)) == 0)
                        break;
                }
            }

            // For drums, chordMask collects every mask at one tick; on a new tick the finished
            // chord moves to previousMask together with its raw pattern, so previousMask and
            // previousRaw are updated as a pair.
            if (isDrums)
            {
                if (lastTick == note.Tick)
                {
                    chordMask |= newMask;
                }
                else
                {
                    previousMask = chordMask;
                    chordMask = newMask;
                    previousRaw = currentRaw;
                    currentRaw = rawFrets;
                }
            }
            else
            {
                previousMask = newMask;
            }

            note.FretMask = newMask;
            lastTick = note.Tick;
        }
    }

    /// <summary>
    /// Mirrors lane order per family. Notes using every lane (63, 31 or 15) are skipped, and bits
    /// not listed in a family's mapping are dropped.
    /// </summary>
    public static void RemapFretBits(List<Note> notes, Instrument instrument)
    {
        switch (instrument)
        {
            case Instrument.GHLGuitar:
            case Instrument.GHLBass:
            case Instrument.GHLRhythm:
            case Instrument.GHLCoop:
                foreach (var n in notes)
                {
                    ushort originalMask = n.FretMask;
                    if (originalMask == 63)
                        continue;

                    ushort newMask = 0;
                    // GHL reverses bits 0-2 among themselves and bits 3-5 among themselves and
                    // keeps 64; for example 9 (1+8) becomes 36 (4+32).
                    if ((originalMask & 8) != 0)
                        newMask |= 32;
                    if ((originalMask & 16) != 0)
                        newMask |= 16;
                    if ((originalMask & 32) != 0)
                        newMask |= 8;
                    if ((originalMask & 1) != 0)
                        newMask |= 4;
                    if ((originalMask & 2) != 0)
                        newMask |= 2;
                    if ((originalMask & 4) != 0)
                        newMask |= 1;
                    if ((originalMask & 64) != 0)
                        newMask |= 64;

                    n.FretMask = newMask;
                }

                break;

            case Instrument.Lead:
            case Instrument.Bass:
            case Instrument.Rhythm:
            case Instrument.GuitarCoop:
            case Instrument.Keyboard:
                foreach (var n in notes)
                {
                    ushort originalMask = n.FretMask;
                    // Five-fret reverses bits 0-4 and keeps 64; for example 3 becomes 24.
                    if (originalMask == 31)
                        continue;

                    // G/R/Y/B/O -> O/B/Y/R/G
                    ushort newMask = 0;
                    if ((originalMask & (1 << 0)) != 0)
                        newMask |= 1 << 4;
                    if ((originalMask & (1 << 1)) != 0)
                        newMask |= 1 << 3;
                    if ((originalMask & (1 << 2)) != 0)
                        newMask |= 1 << 2;
                    if ((originalMask & (1 << 3)) != 0)
                        newMask |= 1 << 1;
                    if ((originalMask & (1 << 4)) != 0)
                        newMask |= 1 << 0;
                    if ((originalMask & 64) != 0)
                        newMask |= 64;

                    n.FretMask = newMask;
                }

                break;

            case Instrument.Drums:
            case Instrument.ProDrums:
                foreach (var n in notes)
                {
                    ushort originalMask = n.FretMask;
                    if (originalMask == 15)
                        continue;

                    // Each test assigns rather than ORs, so later tests win: mask 3 first becomes
                    // 8, then 4. Masks with none of bits 0-3 are left unchanged.
                    if ((originalMask & (1 << 0)) != 0)
                        n.FretMask = 1 << 3;
                    if ((originalMask & (1 << 1)) != 0)
                        n.FretMask = 1 << 2;
                    if ((originalMask & (1 << 2)) != 0)
                        n.FretMask = 1 << 1;
                    if ((originalMask & (1 << 3)) != 0)
                        n.FretMask = 1 << 0;
                }

                foreach (var n in notes)
                {
                    ushort originalMask = n.FretMask;
                    // diff is ChordMask XOR the first-pass mask; its bits 3, 2 and 1 decide where
                    // bits 4, 5 and 6 go. FretMask 16 with ChordMask 16 gives diff 0 and becomes
                    // 64; with ChordMask 24 diff is 8 and it becomes 32.
                    ushort diff = (ushort)(n.ChordMask ^ originalMask);
                    if (originalMask == 15)
                        continue;

                    if ((originalMask & (1 << 4)) != 0 && (diff & (1 << 3)) == 0)
                        n.FretMask = 1 << 6;
                    if ((originalMask & (1 << 4)) != 0 && (diff & (1 << 3)) != 0)
                        n.FretMask = 1 << 5;
                    if ((originalMask & (1 << 5)) != 0 && (diff & (1 << 2)) == 0)
                        n.FretMask = 1 << 5;
                    if ((originalMask & (1 << 5)) != 0 && (diff & (1 << 2)) != 0)
                        n.FretMask = 1 << 4;
                    if ((originalMask & (1 << 6)) != 0 && (diff & (1 << 1)) == 0)
                        n.FretMask = 1 << 4;
                    if ((originalMask & (1 << 6)) != 0 && (diff & (1 << 1)) != 0)
                        n.FretMask = 1 << 5;
                }

                break;
        }
    }

    /// <summary>
    /// Adds one extra fret to single or two-note raw chords, turning them into CHORD notes. Only
    /// the first note at each tick is processed, and each choice depends on the previous one
    /// through lastRaw, previousRaw and lastAddedFret, so the list must be in tick order.
    /// </summary>
    public static void AssignChordFrets(List<Note> notes, ControllerType controllerType)
    {
        var sustainStartIndex = 0;
        var lastTick = 0U;
        ushort lastRaw = 0;
        ushort previousRaw = 0;
        ushort lastAddedFret = 0;
        ushort openMask;

        if (controllerType == ControllerType.GHLiveGuitar)
            openMask = (ushort)Note.FretFlags.Open;
        else
            openMask = (ushort)Note.FretFlags.Open;

        for (var n = 0; n < notes.Count; n++)
        {
            var note = notes[n];
            // FretCount is set for every note, including the later notes at a tick that are
            // skipped next.
            note.FretCount = ColorConverter.CountBits(note.FretMask);

            if (note.Tick == lastTick)
                continue;

            lastTick = note.Tick;
            var rawCount = ColorConverter.CountBits(note.ChordMask);
            // Raw chords of three or more and open notes get no extra fret.
            if (rawCount >= 3 || note.FretMask == openMask)
                continue;

            // sustainStartIndex remembers the last note that is not an extended sustain, which is
            // where the chord-bit lookup below starts.
            if (!note.IsExtendedSustain)
                sustainStartIndex = n;

            var target = note;
            var blocked = note.ChordMask;

            // For sustains the added fret goes on the chord member with the lowest FretMask, and
            // lanes taken by the sustain's chord bits or by notes linked over its TickLength are
            // blocked.
            if (note.IsExtendedSustain && rawCount <= 2)
            {
                if (note.IsChord)
                {
                    foreach (var chordNote in note.Chord)
                    {
                        if (target.FretMask > chordNote.FretMask)
                            target = chordNote;
                    }
                }

                blocked |= ChordHelpers.GetChordBits(notes, target.Tick, sustainStartIndex);

                // Walks back from n to the nearest index whose tick differs from the target's,
                // giving the start for EnumerateLinked.
                var searchStart = 0;
                var index = n;
                while (n > 0)
                {
                    if (notes[index].Tick != target.Tick)
                    {
                        searchStart = index;
                        break;
                    }

                    index--;
                }

                if (target.TickLength > 0)
                {
                    foreach (var linked in ChordHelpers.EnumerateLinked<Note>(notes, target.Tick,
                                 (uint)target.TickLength, searchStart))
                    {
                        blocked |= linked.FretMask;
                    }
                }
            }

            // topFret is the highest lane bit: 32 for six-lane GHLive controllers, 16 otherwise.
            ushort topFret;
            if (controllerType == ControllerType.GHLiveGuitar)
                topFret = 32;
            else
                topFret = 16;

            ushort fret;
            var targetRaw = target.ChordMask;
            bool movingDown;

            // A target holding the top lane starts from index 0 of its raw bits and searches
            // downward; otherwise it starts from the last raw bit and searches upward.
            if ((target.FretMask & topFret) != 0)
            {
                fret = ColorConverter.SelectBit(targetRaw, 0);
                movingDown = true;
            }
            else
            {
                var targetCount = ColorConverter.CountBits(targetRaw);
                fret = ColorConverter.SelectBit(targetRaw, targetCount - 1);
                movingDown = false;
            }

            // The same raw pattern as the last processed note reuses the fret added then, keeping
            // repeated chords identical.
            if (lastRaw == targetRaw && !target.IsExtendedSustain)
            {
                target.FretMask |= lastAddedFret;
                if (ColorConverter.CountBits(previousRaw) > 1)
                    target.Flags |= Note.NoteFlags.CHORD;
            }
            else
            {
                var attempts = 0;
                // The candidate bounces between 1 and topFret one shift per attempt; starting at 4
                // moving up with topFret 16 it tries 8, 16, 8, 4, 2, 1, 2, and so on, so twelve
                // attempts reach every lane.
                do
                {
                    if (movingDown)
                    {
                        if (fret == 1)
                        {
                            movingDown = false;
                            fret <<= 1;
                        }
                        else
                        {
                            fret >>= 1;
                        }
                    }
                    else if (fret == topFret)
                    {
                        movingDown = true;
                        fret >>= 1;
                    }
                    else
                    {
                        fret <<= 1;
                    }

                    attempts++;

                    // A candidate must be free, not already in the raw chord, and, for a new
                    // pattern, must not rebuild the previous raw pattern exactly.
                    if ((blocked & fret) == 0 && (targetRaw & fret) == 0 &&
                        (lastRaw == targetRaw || previousRaw != (targetRaw | fret)))
                        break;
                } while (attempts < 12);

                lastRaw = target.ChordMask;

                // If no candidate qualified, the note is left unchanged, but lastRaw and
                // previousRaw still advance.
                if (attempts < 12)
                {
                    target.FretMask |= fret;
                    target.Flags |= Note.NoteFlags.CHORD;
                    lastAddedFret = fret;
                }

                previousRaw = target.ChordMask;
            }
        }
    }

    /// <summary>
    /// Swaps bits 0-2 with bits 3-5 (1 to 8, 8 to 1, 2 to 16, and so on), so 3 becomes 24. A mask
    /// holding 64 collapses to 64 alone, and higher bits are dropped.
    /// </summary>
    public static void CollapseFretBits(List<Note> notes)
    {
        foreach (var n in notes)
        {
            ushort originalMask = n.FretMask;
            ushort newMask = 0;

            if ((originalMask & 64) != 0)
            {
                newMask = 64;
            }
            else
            {
                if ((originalMask & 8) != 0)
                    newMask |= 1;
                if ((originalMask & 16) != 0)
                    newMask |= 2;
                if ((originalMask & 32) != 0)
                    newMask |= 4;
                if ((originalMask & 1) != 0)
                    newMask |= 8;
                if ((originalMask & 2) != 0)
                    newMask |= 16;
                if ((originalMask & 4) != 0)
                    newMask |= 32;
            }

            n.FretMask = newMask;
        }
    }

    /// <summary>
    /// Copies bits 1-3 up into bits 4-6; bit 0 is not copied because 1&lt;&lt;3 is 8, which the 112
    /// mask removes. 6 becomes 54.
    /// </summary>
    internal static ushort EncodeFlagBits(ushort value)
    {
        return (ushort)(value | ((value << 3) & 112));
    }

    /// <summary>
    /// Keeps bits 0-3 and folds bits 4-6 down onto bits 1-3, dropping anything higher: 48 becomes
    /// 6.
    /// </summary>
    internal static ushort DecodeFlagBits(ushort value)
    {
        return (ushort)((value & 15) | ((value & 112) >> 3));
    }

    /// <summary>
    /// Makes each pair 2/16, 4/32 and 8/64 all-or-nothing: 32 decodes to 4 and encodes to 36.
    /// </summary>
    internal static ushort NormalizeFlagBits(ushort value)
    {
        return EncodeFlagBits(DecodeFlagBits(value));
    }

    /// <summary>
    /// Carries the lane count from RandomizeNoteMasks into each RandomMask call.
    /// </summary>
    private struct RollState
    {
        public int range;
    }
}
