/*
 * Defines StrikeCore's shared enums for instrument, difficulty, controller type and game mode,
 * each numbered from 0 in declaration order, along with the Modifier flags.
 */
using System;

namespace StrikeCore
{
    public enum Instrument
    {
        Lead,
        Bass,
        Rhythm,
        GuitarCoop,
        Keyboard,
        GHLGuitar,
        GHLBass,
        GHLRhythm,
        GHLCoop,
        Drums,
        ProDrums
    }

    /// <summary>
    /// Easy is 0 and Expert is 3, so numeric comparisons follow difficulty order.
    /// </summary>
    public enum Difficulty
    {
        Easy,
        Medium,
        Hard,
        Expert
    }

    public enum ControllerType
    {
        FiveFret,
        GHLiveGuitar,
        Drums,
        FiveLaneDrums
    }

    public enum GameMode
    {
        Standard,
        Versus,
        Training
    }

    /// <summary>
    /// Each modifier has its own bit, so several combine with |; AllHopos | MirrorMode, for
    /// example, is 2 | 32 = 34, and None is 0.
    /// </summary>
    [Flags]
    public enum Modifier
    {
        None = 0,
        AllStrums = 1 << 0,
        AllHopos = 1 << 1,
        AllTaps = 1 << 2,
        AllOpens = 1 << 3,
        HoposToTaps = 1 << 4,
        MirrorMode = 1 << 5,
        Shuffle = 1 << 6,
        DoubleNotes = 1 << 7,
        NoStarPower = 1 << 8,
        HiddenNotes = 1 << 9,
        SuddenNotes = 1 << 10,
        NoSustains = 1 << 11,
        SoloTrackOnly = 1 << 12,
        InstantSwitch = 1 << 13,
        Brutal = 1 << 14,
        AudioOnly = 1 << 15,
        NoNotes = 1 << 16,
        NoFretboard = 1 << 17,
        NoHighway = 1 << 18,
        ForceStrum = 1 << 19,
        GrimAce = 1 << 20
    }
}
