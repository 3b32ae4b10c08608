/*
 * Names the game's sound effects and loads their samples. SoundEffect looks for a file named after
 * the effect under the data folder's Sounds, then FreestyleDrums, trying each audio extension in
 * turn. It keeps the handle that SampleLoad returns, or 0 when no file matched. SoundEffectGroup
 * holds interchangeable variants and hands out one chosen at random.
 */
using System.Collections.Generic;
using System.IO;

public enum SoundEffectType
{
    NoteRipple,
    StarPowerAwarded,
    StarPowerAvailable,
    StarPowerDeployed,
    StarPowerRelease,
    BadNote1,
    BadNote2,
    BadNote3,
    BadNote4,
    BadNote5,
    LoseMultiplier,
    RewindHighway,
    SongFail,
    UIScrollUp,
    UIScrollDown,
    UIConfirm,
    UICancel,
    FreestyleSnare,
    FreestyleKick,
    FreestyleTom1,
    FreestyleTom2,
    FreestyleTom3,
    FreestyleCymbal1,
    FreestyleCymbal2,
    FreestyleCymbal3,
    None
}

/// <summary>A sound effect sample from the data folder's Sounds/ (or FreestyleDrums/ for the drum kit).</summary>
public struct SoundEffect
{
    public readonly float Volume;
    public readonly int Handle;

    public SoundEffect(string name, float volume, int maxPlaybacks)
    {
        Volume = volume;
        string data = ColorConverter.GetDataDirectory();
        string file = ColorConverter.FindFile(Path.Combine(data, "Sounds", name), BassAudioManager.AudioExtensions, 3)
            ?? ColorConverter.FindFile(Path.Combine(data, "FreestyleDrums", name), BassAudioManager.AudioExtensions, 3);
        Handle = file == null ? 0 : BassNative.SampleLoad(file);
    }
}

/// <summary>The variants of one drum sound at one velocity layer.</summary>
public class SoundEffectGroup
{
    public readonly List<SoundEffect> Effects = new List<SoundEffect>();

    public void Add(SoundEffect effect)
    {
        Effects.Add(effect);
    }

    /// <summary>
    /// Random.Range with int bounds excludes the maximum, so every variant can be picked. In an
    /// empty group Range returns 0 and the list index throws.
    /// </summary>
    public SoundEffect GetRandom() => Effects[UnityEngine.Random.Range(0, Effects.Count)];
}
