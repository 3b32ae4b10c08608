/*
 * Drives a drum-lane neck display: packed fret bitmasks are optionally remapped, unpacked into
 * per-lane bits, and each matching lane's fret animator is advanced, then reset after a short
 * coroutine delay. Note events restart sprite, release, head or accent animators per lane and play
 * particles, while an open note (mask 128) refreshes every fret at once. Lane-visibility methods
 * toggle per-lane game objects and set isSingle, which gates the open-hit effect. flipNotes, set
 * by the remap methods, decides whether masks go through the mapping tables, and lastFretPacked is
 * shared by both fret-apply methods to skip repeated masks.
 */
using System.Collections;
using UnityEngine;

public class DrumsNeckController : BaseNeckController
{
    /// <summary>
    /// Indexed by lane in parallel with FretAnimators, as are the particle and accent arrays; loops
    /// bound them by FretAnimators.Length, so each needs at least that many entries.
    /// </summary>
    public Animator[] ReleaseAnimators;

    [SerializeField]
    OpenHitAnimator openHitAnimator;

    [SerializeField]
    ParticleSystem[] noteParticles;

    [SerializeField]
    ParticleSystem[] accentParticles;

    public Animator[] AccentAnimators;

    public Animator[] AccentHitAnimators;

    private float ghostFadeDelay = 0.15f;

    /// <summary>
    /// One cached WaitForSeconds reused by every PulseRoutine, so each pulse holds a fret for about
    /// 33 ms without allocating a new yield object.
    /// </summary>
    private readonly YieldInstruction fretResetDelay = new WaitForSeconds(0.033f);

    public override void HideAllNotes()
    {
        for (int x = 0; x < FretAnimators.Length; x++)
        {
            FretAnimators[x].gameObject.SetActive(false);
            ReleaseAnimators[x].gameObject.SetActive(false);
            noteParticles[x].gameObject.SetActive(false);
            accentParticles[x].gameObject.SetActive(false);

            // Set inside the loop, so isSingle only changes when there is at least one lane.
            isSingle = true;

            HeadAnimators[x].gameObject.SetActive(false);
            SpriteAnimators[x].gameObject.SetActive(false);
            AccentAnimators[x].gameObject.SetActive(false);
            AccentHitAnimators[x].gameObject.SetActive(false);
        }

    }

    void Awake()
    {
        // Without the global instance the method returns early, and particle emission keeps its
        // scene settings.
        if (GlobalVariables.Instance == null)
        {
            return;
        }

        if (!GameOptions.ParticlesEnabled)
        {
            foreach (var item in noteParticles)
            {
                // Particle modules are struct views that forward to their system, so setting
                // enabled on this local copy changes the particle system itself.
                var emission = item.emission;
                emission.enabled = false;
            }

            foreach (var item in accentParticles)
            {
                var emission = item.emission;
                emission.enabled = false;
            }
        }
    }

    protected ushort MapLegacyFrets(ushort value)
    {
        // Exact-match table: any value not listed, including most combined masks, returns 0; for
        // example 3 returns 1 and 2 returns 0.
        switch (value)
        {
            case (0):
                return (5);
            case (1):
                return (8);
            case (3):
                return (1);
            case (5):
                return (1);
            case (161):
                return (65475);
            case (31):
                return (91);
            default:
                return (0);
        }
    }

    private ushort lastFretPacked = 0;
    private bool flipNotes = false;
    private bool isSingle = false;
    ParticleSystem.MinMaxGradient noteColorWhite;
    ParticleSystem.MinMaxGradient noteColorPurple;
    public override void ApplyLowerFrets(ushort fret)
    {
        if (flipNotes == true)
        {
            fret = MapLegacyFrets(fret);
        }

        // Compared after remapping and against the mask last stored by either apply method, so a
        // repeated mask does not pulse the frets again.
        if (fret == lastFretPacked) return;

        // -166 is the bitwise complement of 165, so this fires when fret has any bit set other
        // than 1, 4, 32 or 128.
        if ((fret & -166) != 0)
        {
            for (int j = 0; j < FretAnimators.Length; j++)
            {
                FretAnimators[j].RefreshFret(true, true);
            }
        }

        for (int i = 0; i < FretAnimators.Length; i++)
        {
            //GLOBAL UNPACK
            int globalFrets = (fret & 0b1110011);
            // i & 0b0101001 keeps bits 0, 3 and 5 of the lane index, so lanes 0 to 7 test bit 0 on
            // even lanes and bit 1 on odd lanes; fret 1 advances lanes 0, 2 and 4.
            int flipFret = 1 << (i & 0b0101001);
            int bitTest = globalFrets & flipFret;


            if (bitTest != 0)
            {
                FretAnimators[i].Advance();
                // The pulse coroutine resets this animator after the shared 33 ms delay.
                base.StartCoroutine(PulseRoutine(FretAnimators[i]));
            }

        }

        lastFretPacked = fret;
    }

    IEnumerator PulseRoutine(BaseFretAnimator fretIn)
    {
        yield return fretResetDelay;
        fretIn.Reset();
    }

    public override void EnableRemap()
    {
        flipNotes = true;
    }

    public override void ShowUpperLanes()
    {
        // Starts at lane 1, so lane 0 keeps its state; isSingle becomes false only when there are
        // at least two lanes, which allows the open-hit animation in HandleNoteEvent.
        for (int x = 1; x < FretAnimators.Length; x++)
        {

            FretAnimators[x].gameObject.SetActive(false);
            ReleaseAnimators[x].gameObject.SetActive(true);
            noteParticles[x].gameObject.SetActive(true);
            accentParticles[x].gameObject.SetActive(true);

            isSingle = false;

            HeadAnimators[x].gameObject.SetActive(true);
            SpriteAnimators[x].gameObject.SetActive(false);
            AccentAnimators[x].gameObject.SetActive(false);
            AccentHitAnimators[x].gameObject.SetActive(true);
        }
    }
    //1,2,4,8,16,32,64,128
    //8,4,2,1,32,16,1,128
    //Note Flip

    protected ushort MapModernFrets(ushort value)
    {
        // Single bits follow the table in the comment above; 8 and 64 both map to 1, and 0 or any
        // single bit above 128 returns 0.
        switch (value)
        {
            case (1):
                return (8);
            case (2):
                return (4);
            case (4):
                return (2);
            case (8):
                return (1);
            case (128):
                return (128);
            case (16):
                return (32);
            case (32):
                return (16);
            case (64):
                return (1);
            default:
                // A multi-bit mask is split into its lowest set bit (value & -value) and the rest
                // (value & (value - 1)), each mapped recursively and ORed; 3 becomes 4 | 8 = 12.
                return (value & (value - 1)) != 0 ? (ushort)(MapModernFrets((ushort)(value & (value - 1))) | MapModernFrets((ushort)(value & -value))) : (ushort)(0);
        }
    }

    protected override IEnumerator CreateSustainRoutine()
    {
        // Sustain and hit routines start at lane 1, while idle and neck routines start at lane 0.
        return ReleaseRoutine(1);
    }

    protected override IEnumerator CreateHitRoutine()
    {
        return ReleaseRoutine(1);
    }

    protected override IEnumerator CreateIdleRoutine()
    {
        return ReleaseRoutine(0);
    }

    private IEnumerator ReleaseRoutine(int index)
    {
        // Refreshes one lane every 0.1 s; from index 1 with five lanes, lane 4 refreshes 0.3 s
        // after lane 1.
        for (int i = index; i < FretAnimators.Length; i++)
        {
            FretAnimators[i].RefreshFret(false, false);
            yield return new WaitForSeconds(0.1f);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        openHitAnimator.PrimaryColor = NoteColors.SoloColorDull;
        openHitAnimator.SecondaryColor = NoteColors.DrumOpenInactive;

        foreach (Animator item in HeadAnimators)
        {
            item.normalColor = NoteColors.GreenInactive;
            item.highlightColor = NoteColors.SoloColorDull;
        }

        foreach (Animator item in ReleaseAnimators)
        {
            item.normalColor = NoteColors.RedInactive;
        }

        // Both gradients are built here; HandleNoteEvent switches note particles between them, so
        // it relies on Start having run.
        noteColorWhite = new ParticleSystem.MinMaxGradient(NoteColors.DrumsColorLighter);
        noteColorPurple = new ParticleSystem.MinMaxGradient(NoteColors.DrumsColor);

        foreach (var item in noteParticles)
        {
            var main = item.main;
            main.startColor = noteColorPurple;
        }
    }

    protected override IEnumerator CreateNeckRoutine()
    {
        return ReleaseRoutine(0);
    }

    public override void HandleOpenHitToggle(bool highlighted)
    {
    }

    public override void ApplyUpperFrets(ushort fret)
    {
        if (flipNotes == true)
        {
            fret = MapModernFrets(fret);
        }

        if (fret == lastFretPacked) return;

        // Bit 128 refreshes every fret before the per-lane unpack.
        if ((fret & 128) != 0)
        {
            for (int j = 0; j < FretAnimators.Length; j++)
            {
                FretAnimators[j].RefreshFret(false, true);
            }
        }

        for (int i = 0; i < FretAnimators.Length; i++)
        {
            // Keeps the low four bits and shifts bits 4 to 6 down by three into bits 1 to 3; fret
            // 17 becomes 1 | 2 = 3, advancing lanes 0 and 1.
            int globalFrets = (fret & 0b0001111) | (fret & 0b1110000) >> 3;
            int flipFret = 1 << i;

            if ((globalFrets & flipFret) != 0)
            {
                FretAnimators[i].Advance();
                base.StartCoroutine(PulseRoutine(FretAnimators[i]));
            }
        }

        lastFretPacked = fret;
    }

    public override void ClearPendingNotes()
    {
    }

    public override void ShowAllLanes()
    {
        for (int x = 0; x < FretAnimators.Length; x++)
        {
            FretAnimators[x].gameObject.SetActive(true);
            ReleaseAnimators[x].gameObject.SetActive(false);
            noteParticles[x].gameObject.SetActive(false);
            accentParticles[x].gameObject.SetActive(false);

            isSingle = true;

            HeadAnimators[x].gameObject.SetActive(false);
            SpriteAnimators[x].gameObject.SetActive(true);
            AccentAnimators[x].gameObject.SetActive(false);
            AccentHitAnimators[x].gameObject.SetActive(true);
        }
    }

    public override void EnableRemapOnReset()
    {
        flipNotes = true;
    }

    public override void HandleNoteEvent(Note fretPackage, bool animateSprites, bool highlighted)
    {
        if (animateSprites == true)
        {
            foreach (Note item in fretPackage.Chord)
            {
                // Stays 4 when the chord member's mask is 128, so an open note restarts
                // SpriteAnimators[4].
                int laneIndex = 4;
                ushort singleFretCheck = item.FretMask;

                if (flipNotes == true)
                {
                    singleFretCheck = MapModernFrets(singleFretCheck);
                }

                if (singleFretCheck != 128)
                {
                    for (laneIndex = 0; laneIndex < FretAnimators.Length; laneIndex++)
                    {
                        // If any of bits 4 to 6 is set, the whole mask is shifted right by three
                        // and its low bits are dropped; 32 becomes 4, so lane 2 matches, and the
                        // break keeps only the lowest matching lane.
                        int globalUnpack = (singleFretCheck & 0b1110000) != 0 ? singleFretCheck >> 3 : singleFretCheck;
                        int flipUnpack = 1 << laneIndex;

                        if ((globalUnpack & flipUnpack) != 0)
                        {
                            ReleaseAnimators[laneIndex].Restart();
                            break;
                        }
                    }
                }

                SpriteAnimators[laneIndex].Restart();
            }
        }

        ushort validatedFret = fretPackage.FretMask;

        if (flipNotes == true)
        {
            validatedFret = MapModernFrets(validatedFret);
        }

        // Tests the unmapped FretMask, so open-note detection does not depend on flipNotes.
        if (fretPackage.FretMask == 128) //"zero" or open notes are handled individually
        {
            // The open-hit effect plays only with advanced effects on and after ShowUpperLanes has
            // cleared isSingle.
            if (GameOptions.AdvancedDrumEffects && (isSingle != true))
            {
                openHitAnimator.RestartHighlighted(false);
            }

            for (int i = 0; i < FretAnimators.Length; i++)
            {
                FretAnimators[i].RefreshFret(false, true);
            }
        }
        else
        {
            for (int i = 0; i < FretAnimators.Length; i++)
            {
                // Same unpack as ApplyUpperFrets, applied to the remapped mask.
                int globalUnpack = (validatedFret & 0b0001111) | (validatedFret & 0b1110000) >> 3;
                int flipUnpack = 1 << i;

                if ((globalUnpack & flipUnpack) != 0)
                {
                    FretAnimators[i].RefreshFret(false, false);

                    if (GameOptions.AdvancedDrumEffects)
                    {
                        // Accents with ghostIsSingle use the accent-hit animator and accent
                        // particles, accents with ghostIsDouble use the accent animator, and every
                        // other note uses the head animator.
                        if (fretPackage.IsAccent && fretPackage.ghostIsSingle)
                        {
                            AccentHitAnimators[i].RestartHighlighted(highlighted);
                            accentParticles[i].Play();
                        }
                        else if (fretPackage.IsAccent && fretPackage.ghostIsDouble)
                        {
                            AccentAnimators[i].RestartHighlighted(highlighted);
                        }
                        else
                        {
                            HeadAnimators[i].RestartHighlighted(highlighted);
                        }

                        var main = noteParticles[i].main;

                        // Highlighted hits switch the particles to the lighter color; otherwise
                        // they return to the base drum color set in Start.
                        if (highlighted)
                        {
                            main.startColor = noteColorWhite;
                        }
                        else
                        {
                            main.startColor = noteColorPurple;
                        }

                        noteParticles[i].Play();
                    }
                }
            }
        }
    }

    public override void OnSustainChanged(ushort fret)
    {
    }

    public override void DisableRemap()
    {
        flipNotes = false;
    }
}
