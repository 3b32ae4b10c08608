/*
 * Loads, looks up, plays and frees the game's sound effects. Initialize fills a fixed array of
 * named effects, then scans the freestyle drum folders into per-drum lists of groups and wraps
 * each list in a function that picks an effect by hit velocity. GetEffect sends the lower enum
 * values to the array and the freestyle drum values to those functions. Initialize must run before
 * GetEffect, and Unload frees the loaded samples and clears the array so Initialize can run again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class SfxManager
{
    //private

    private static SoundEffect[] soundEffects;

    /// <summary>
    /// Maps each freestyle drum type to a function that turns a hit velocity into one effect from
    /// that drum's groups.
    /// </summary>
    private static Dictionary<SoundEffectType, Func<short, SoundEffect>> drumLookups;

    /// <summary>
    /// Set last in Initialize and cleared first in Unload, so a repeated Initialize returns early
    /// without reloading.
    /// </summary>
    private static bool initialized = false;

    /// <summary>
    /// Holds one group per velocity layer found on disk, lowest layer first; the other drum lists
    /// below share this layout.
    /// </summary>
    private static List<SoundEffectGroup> snareGroups;

    private static List<SoundEffectGroup> kickGroups;

    private static List<SoundEffectGroup> tom1Groups;

    private static List<SoundEffectGroup> tom2Groups;

    private static List<SoundEffectGroup> tom3Groups;

    private static List<SoundEffectGroup> hihatGroups;

    private static List<SoundEffectGroup> rideGroups;

    private static List<SoundEffectGroup> crashGroups;

    //public

    public static SoundEffect GetEffect(SoundEffectType effect, short velocity = 0)
    {
        // Values below FreestyleSnare are the fixed effects and index the array directly, so
        // velocity is ignored for them.
        if(effect < SoundEffectType.FreestyleSnare)
        {
            return soundEffects[(int)effect];
        }

        // Freestyle drum types choose a group by velocity; a type with no dictionary entry makes
        // the indexer throw KeyNotFoundException.
        return drumLookups[effect].Invoke(velocity);
    }

    public static void PlayRandomDrum()
    {
        // Unity's integer Range excludes its upper bound, so this picks one of the enum values 5
        // through 9.
        SoundEffectType randomEffect = (SoundEffectType)UnityEngine.Random.Range(5, 10);
        BassAudioManager.Instance.PlaySound(randomEffect);
    }

    public static void PlayEffect(SoundEffectType effect)
    {
        // None has no sound, so it is dropped before it reaches the audio manager.
        if (effect == SoundEffectType.None)
        {
            return;
        }
        BassAudioManager.Instance.PlaySound(effect);
    }

    public static void Initialize()
    {
        if (initialized)
        {
            return;
        }
        // Covers the case where the flag is false but the array is already allocated; the load is
        // refused rather than repeated.
        if (soundEffects != null)
        {
            Debug.LogError("Tried to initialize the already initialized sound effects!");
            return;
        }
        // Sized at one less than the number of enum names; slots are filled by position, so slot i
        // must match the enum value i that GetEffect casts to an index.
        soundEffects = new SoundEffect[Enum.GetNames(typeof(SoundEffectType)).Length - 1];
        soundEffects[0] = new SoundEffect("notes_ripple_up_01", 1f, 1);
        soundEffects[1] = new SoundEffect("sp_awarded", 0.5f, 4);
        soundEffects[2] = new SoundEffect("star_available", 0.5f, 4);
        soundEffects[3] = new SoundEffect("star_deployed", 0.2f, 4);
        soundEffects[4] = new SoundEffect("star_release", 0.5f, 4);
        soundEffects[5] = new SoundEffect("bad_note1", 0.5f, 4);
        soundEffects[6] = new SoundEffect("bad_note2", 0.5f, 4);
        soundEffects[7] = new SoundEffect("bad_note3", 0.5f, 4);
        soundEffects[8] = new SoundEffect("bad_note4", 0.5f, 4);
        soundEffects[9] = new SoundEffect("bad_note5", 0.5f, 4);
        soundEffects[10] = new SoundEffect("ui_lose_multiplier", 0.7f, 4);
        soundEffects[11] = new SoundEffect("ui_rewind_highway_sound", 1f, 4);
        soundEffects[12] = new SoundEffect("gh3_sudden_death", 1f, 1);
        soundEffects[13] = new SoundEffect("UIScrollUp", 1f, 32);
        soundEffects[14] = new SoundEffect("UIScrollDown", 1f, 32);
        soundEffects[15] = new SoundEffect("UIConfirm", 1f, 32);
        soundEffects[16] = new SoundEffect("UICancel", 1f, 32);

        snareGroups = new List<SoundEffectGroup>();
        LoadDrumGroups("Snare", snareGroups);

        kickGroups = new List<SoundEffectGroup>();
        LoadDrumGroups("Kick", kickGroups);

        tom1Groups = new List<SoundEffectGroup>();
        LoadDrumGroups("Tom1", tom1Groups);

        tom2Groups = new List<SoundEffectGroup>();
        LoadDrumGroups("Tom2", tom2Groups);

        tom3Groups = new List<SoundEffectGroup>();
        LoadDrumGroups("Tom3", tom3Groups);

        hihatGroups = new List<SoundEffectGroup>();
        LoadDrumGroups("Hihat", hihatGroups);

        rideGroups = new List<SoundEffectGroup>();
        LoadDrumGroups("Ride", rideGroups);

        crashGroups = new List<SoundEffectGroup>();
        LoadDrumGroups("Crash", crashGroups);

        // Built only after every group list is filled, because each lookup fixes its step size
        // from its list's count at creation.
        drumLookups = new Dictionary<SoundEffectType, Func<short, SoundEffect>>();
        drumLookups[SoundEffectType.FreestyleSnare] = CreateVelocityLookup(snareGroups);
        drumLookups[SoundEffectType.FreestyleKick] = CreateVelocityLookup(kickGroups);
        drumLookups[SoundEffectType.FreestyleTom1] = CreateVelocityLookup(tom1Groups);
        drumLookups[SoundEffectType.FreestyleTom2] = CreateVelocityLookup(tom2Groups);
        drumLookups[SoundEffectType.FreestyleTom3] = CreateVelocityLookup(tom3Groups);
        drumLookups[SoundEffectType.FreestyleCymbal1] = CreateVelocityLookup(hihatGroups);
        drumLookups[SoundEffectType.FreestyleCymbal2] = CreateVelocityLookup(rideGroups);
        drumLookups[SoundEffectType.FreestyleCymbal3] = CreateVelocityLookup(crashGroups);

        initialized = true;
    }

    private static Func<short, SoundEffect> CreateVelocityLookup(List<SoundEffectGroup> sfxHolder)
    {
        // A drum with no files on disk yields a function that returns the default SoundEffect for
        // any velocity.
        if (sfxHolder.Count == 0) return (velocity) => default;
        // Splits the 0 to 127 velocity range into equal bands; with 3 groups steps is 42, so
        // velocity 100 gives 100 / 42 = 2, the last group.
        int steps = 127 / sfxHolder.Count;
        return (velocity) =>
        {
            // Integer division can leave a band past the last group, so larger results clamp to
            // it: with 3 groups, velocity 127 gives 127 / 42 = 3, clamped to group 2.
            int groupIndex = (velocity / steps) < sfxHolder.Count ? velocity / steps : sfxHolder.Count - 1;
            return sfxHolder[(groupIndex)].GetRandom();
        };
    }

    private static void LoadDrumGroups(string drumName, List<SoundEffectGroup> sfxHolder)
    {
        // Checks up to eight velocity layers, numbered 1 to 8 in the file names.
        for (int layer = 0; layer < 8; layer++)
        {
            // A layer counts only if its variant 1 file exists under FreestyleDrums and the drum's
            // folder; skipped layers leave no gap, so group indices stay dense.
            if (ColorConverter.FindFile(Path.Combine(ColorConverter.GetDataDirectory(), "FreestyleDrums", drumName, string.Format("{0} {1} {2}", drumName, layer + 1, 1)), BassAudioManager.AudioExtensions, 3) != null)
            {
                sfxHolder.Add(new SoundEffectGroup());
                // Adds each of up to three variants that exist; GetRandom later chooses among
                // them.
                for (int variant = 0; variant < 3; variant++)
                {
                    if (ColorConverter.FindFile(Path.Combine(ColorConverter.GetDataDirectory(), "FreestyleDrums", drumName, string.Format("{0} {1} {2}", drumName, layer + 1, variant + 1)), BassAudioManager.AudioExtensions, 3) != null)
                    {
                        // The effect gets a path relative to the drum folder, without the data
                        // directory or the FreestyleDrums prefix.
                        SoundEffect effect = new SoundEffect(Path.Combine(drumName, string.Format("{0} {1} {2}", drumName, layer + 1, variant + 1)), 1f, 64);
                        sfxHolder[sfxHolder.Count - 1].Add(effect);
                    }
                }
            }
        }
    }

    public static void Unload()
    {
        initialized = false;

        // Fixed effects are freed only when they hold a nonzero handle.
        for (int v = 0; v < soundEffects.Length; v++)
        {
            if (soundEffects[v].Handle != 0)
            {
                BassNative.FreeSample(soundEffects[v].Handle);
            }
        }

        foreach (List<SoundEffectGroup> list in new List<SoundEffectGroup>[]
        {
            snareGroups,
            kickGroups,
            tom1Groups,
            tom2Groups,
            tom3Groups,
            hihatGroups,
            rideGroups,
            crashGroups
        })
        {
            foreach (SoundEffectGroup group in list)
            {
                foreach (SoundEffect effect in group.Effects)
                {
                    // Drum effects are freed without the handle check used for the fixed effects.
                    BassNative.FreeSample(effect.Handle);
                }
            }
        }
        // Clearing the array lets a later Initialize pass its guard; the drum lists and lookups
        // are replaced at that point.
        soundEffects = null;
    }
}
