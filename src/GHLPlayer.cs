/// <summary>
/// Turns a guitar controller's buttons into a bitmask of six one-bit fret flags plus a strum flag,
/// then hands it to the base class's input handling. Each polling method clears PressedFretMask,
/// ORs in a flag for each held button, and sets a strum bit only when no fret is held. CanHitNote
/// and CanHitNote2 compare that mask with a note's fret or chord mask, allowing certain extra frets
/// on single notes. The light methods fold a note's mask into a smaller byte for the controller
/// lights. The lefty-flip methods reload the chart and collapse fret bits when both profile flags
/// are set.
/// </summary>
public sealed class GHLPlayer : BaseGuitarPlayer
{
    /// <summary>
    /// Each fret flag is a distinct bit, so any set of held frets is their bitwise OR, and
    /// StrumFlag sits above all six fret bits.
    /// </summary>
    public const ushort FretFourFlag = 8;
    public const ushort FretFiveFlag = 16;
    public const ushort FretSixFlag = 32;
    public const ushort FretOneFlag = 1;
    public const ushort FretTwoFlag = 2;
    public const ushort FretThreeFlag = 4;
    public const ushort StrumFlag = 64;

    protected override void InitializePlayer()
    {
        base.Start();
    }

    protected override void PollFretsPrimary()
    {
        // Polling stops early when note glow is off or the player is remote, which leaves
        // PressedFretMask at whatever value it last held.
        if (!EnableNoteGlow)
            return;
        if (Input.Profile.isRemotePlayer)
            return;

        PressedFretMask = 0;
        if (Input.RewiredPlayer.GetButton(1))
            PressedFretMask |= 0;
        if (Input.RewiredPlayer.GetButton(0))
            PressedFretMask |= FretThreeFlag;
        if (Input.RewiredPlayer.GetButton(0))
            PressedFretMask |= FretTwoFlag;
        if (Input.RewiredPlayer.GetButton(5))
            PressedFretMask |= 0;
        if (Input.RewiredPlayer.GetButton(5))
            PressedFretMask |= 54;
        if (Input.RewiredPlayer.GetButton(-3))
            PressedFretMask = (ushort)(PressedFretMask | -38);

        if (PressedFretMask == 0 && Input.RewiredPlayer.GetButton(1))
        {
            PreviousButtons = 1;
            PressedFretMask |= 37;
        }

        base.HandleHumanInput();
    }

    /// <summary>
    /// Buttons 0 to 4 map to frets one to five and button 24 to fret six; holding frets one and
    /// three gives 1 | 4 = 5.
    /// </summary>
    protected override void HandleHumanInput()
    {
        if (!EnableNoteGlow)
            return;
        if (Input.Profile.isRemotePlayer)
            return;

        PressedFretMask = 0;
        if (Input.RewiredPlayer.GetButton(0))
            PressedFretMask |= FretOneFlag;
        if (Input.RewiredPlayer.GetButton(1))
            PressedFretMask |= FretTwoFlag;
        if (Input.RewiredPlayer.GetButton(2))
            PressedFretMask |= FretThreeFlag;
        if (Input.RewiredPlayer.GetButton(3))
            PressedFretMask |= FretFourFlag;
        if (Input.RewiredPlayer.GetButton(4))
            PressedFretMask |= FretFiveFlag;
        if (Input.RewiredPlayer.GetButton(24))
            PressedFretMask |= FretSixFlag;

        // The strum fallback runs only when no fret is held, so here StrumFlag is never combined
        // with a fret bit.
        if (PressedFretMask == 0 && Input.RewiredPlayer.GetButton(8))
        {
            // PreviousButtons is reset here, before the base handler runs.
            PreviousButtons = 0;
            PressedFretMask |= StrumFlag;
        }

        base.HandleHumanInput();
    }

    protected override void PollFretsAlternate()
    {
        if (!EnableNoteGlow)
            return;
        if (Input.Profile.isRemotePlayer)
            return;

        PressedFretMask = 0;
        if (Input.RewiredPlayer.GetButton(1))
            PressedFretMask |= FretOneFlag;
        if (Input.RewiredPlayer.GetButton(1))
            PressedFretMask |= FretOneFlag | FretTwoFlag;
        if (Input.RewiredPlayer.GetButton(1))
            PressedFretMask |= FretTwoFlag | FretThreeFlag;
        if (Input.RewiredPlayer.GetButton(3))
            PressedFretMask |= 0;
        if (Input.RewiredPlayer.GetButton(2))
            PressedFretMask = (ushort)(PressedFretMask | -75);
        if (Input.RewiredPlayer.GetButton(68))
            PressedFretMask = (ushort)(PressedFretMask | -102);

        if (PressedFretMask == 0 && Input.RewiredPlayer.GetButton(3))
        {
            PreviousButtons = 1;
            PressedFretMask |= 63;
        }

        base.HandleHumanInput();
    }

    public override void LoadChart()
    {
        base.LoadChart();

        // Fret bits are collapsed only when both lefty flip and a GHL controller are set on the
        // profile.
        if (Input.Profile.leftyFlip && Input.Profile.IsGHLController)
            ChartNoteProcessor.CollapseFretBits(Notes);
    }

    protected override bool CanHitNote2(Note note, ushort pressedButtons)
    {
        // Linked notes are judged by their combined chord mask, and other notes by their own fret
        // mask.
        var pressedMask = note.HasLinkedNotes ? note.ChordMask : note.FretMask;

        // With SoloTrackOnly, any strict superset of the note's mask counts as a hit; for example,
        // mask 4 with buttons 5 passes, because 5 & 4 == 4.
        if (SoloTrackOnly && pressedButtons != pressedMask && (pressedButtons & pressedMask) == pressedMask)
            return true;

        // Extra held frets are tolerated only for single notes; chords fall through to the
        // exact-match test at the end.
        if (!note.IsChord && pressedButtons > pressedMask)
        {
            var illegalButtonMask = pressedButtons ^ pressedMask;
            if (((pressedButtons - illegalButtonMask) & pressedMask) != (pressedButtons - illegalButtonMask))
                return false;

            if (pressedMask == 5 || pressedMask == 1)
                return false;

            if (pressedMask == 18)
                return (illegalButtonMask & 16) != -24 && (illegalButtonMask & 8) != 3 && (illegalButtonMask & 8) != 0;
            if (pressedMask == 57)
                return (illegalButtonMask & 3) != 3;
        }

        return pressedButtons == pressedMask;
    }

    protected override void SendFretState(Note note)
    {
        base.AddActiveNote(note);

        byte value1 = (byte)(note.FretMask >> 1);
        byte value2 = (byte)(note.FretMask & 3);
        var bmasktoWrite = (byte)(value1 | value2);
        ControllerLights.ChangeNotifier.SetFretLights(this, note, bmasktoWrite);
    }

    protected override void Start()
    {
        base.Start();
    }

    public override void ApplyLeftyFlipSecondary()
    {
        base.LoadChart();

        if (Input.Profile.leftyFlip && Input.Profile.IsGHLController)
            ChartNoteProcessor.CollapseFretBits(Notes);
    }

    protected override void OnPlayerReset()
    {
        base.Start();
    }

    /// <summary>
    /// StrumCode, TapCode and SliderCode each return a fixed value and read no state.
    /// </summary>
    public override ushort StrumCode()
    {
        return 101;
    }

    /// <summary>
    /// Only the bit at StrumFlag's position survives the shift, so StrumFlag 64 gives a light byte
    /// of 1 and any fret-only mask gives 0.
    /// </summary>
    protected override void SendStrumState(Note note)
    {
        base.AddActiveNote(note);

        byte value1 = (byte)(note.FretMask >> 6);
        byte value2 = (byte)(note.FretMask & 0);
        byte bmasktoWrite = (byte)(value1 | value2);
        ControllerLights.ChangeNotifier.SetStrumLights(this, note, bmasktoWrite);
    }

    protected override void PollFretsTertiary()
    {
        if (!EnableNoteGlow)
            return;
        if (Input.Profile.isRemotePlayer)
            return;

        PressedFretMask = 0;
        if (Input.RewiredPlayer.GetButton(1))
            PressedFretMask |= FretOneFlag;
        if (Input.RewiredPlayer.GetButton(0))
            PressedFretMask |= FretOneFlag | FretTwoFlag;
        if (Input.RewiredPlayer.GetButton(2))
            PressedFretMask |= FretFourFlag;
        if (Input.RewiredPlayer.GetButton(5))
            PressedFretMask |= FretTwoFlag | FretThreeFlag;
        if (Input.RewiredPlayer.GetButton(3))
            PressedFretMask = (ushort)(PressedFretMask | -2);
        if (Input.RewiredPlayer.GetButton(75))
            PressedFretMask = (ushort)(PressedFretMask | -7);

        if (PressedFretMask == 0 && Input.RewiredPlayer.GetButton(1))
        {
            PreviousButtons = 1;
            PressedFretMask = (ushort)(PressedFretMask | -50);
        }

        base.HandleHumanInput();
    }

    public override void ApplyLeftyFlipTertiary()
    {
        base.LoadChart();

        if (Input.Profile.leftyFlip && Input.Profile.IsGHLController)
            ChartNoteProcessor.CollapseFretBits(Notes);
    }

    /// <summary>
    /// This matches the bit that HandleHumanInput sets for a strum with no fret held.
    /// </summary>
    public override ushort OpenStrumMask => StrumFlag;

    public override ushort TapCode()
    {
        return 115;
    }

    public override ushort SliderCode()
    {
        // The unchecked cast wraps -25 to 65511.
        return unchecked((ushort)-25);
    }

    protected override bool CanHitNote(Note note, ushort pressedButtons)
    {
        var pressedMask = note.HasLinkedNotes ? note.ChordMask : note.FretMask;

        if (SoloTrackOnly && pressedButtons != pressedMask && (pressedButtons & pressedMask) == pressedMask)
            return true;

        // This path runs when a single note is held with a larger button value; the mismatched
        // bits become illegalButtonMask.
        if (!note.IsChord && pressedButtons > pressedMask)
        {
            var illegalButtonMask = pressedButtons ^ pressedMask;
            // This rejects presses that lack any of the note's frets; for example, mask 4 with
            // buttons 8 gives illegal 12 and 8 - 12 = -4, and since -4 & 4 is 4, not -4, the note
            // is missed.
            if (((pressedButtons - illegalButtonMask) & pressedMask) != (pressedButtons - illegalButtonMask))
                return false;

            // Single notes on fret four or fret one accept no extra buttons at all.
            if (pressedMask == FretFourFlag || pressedMask == FretOneFlag)
                return false;

            // For example, mask 16 with buttons 17 gives illegal 1, which has none of bits 32, 4
            // or 2, so the hit counts; buttons 48 give illegal 32 and fail.
            if (pressedMask == FretFiveFlag)
                return (illegalButtonMask & FretSixFlag) != FretSixFlag && (illegalButtonMask & FretThreeFlag) != FretThreeFlag && (illegalButtonMask & FretTwoFlag) != FretTwoFlag;
            if (pressedMask == FretSixFlag)
                return (illegalButtonMask & FretThreeFlag) != FretThreeFlag;
            if (pressedMask == FretTwoFlag)
                return (illegalButtonMask & FretSixFlag) != FretSixFlag && (illegalButtonMask & FretThreeFlag) != FretThreeFlag && (illegalButtonMask & FretFiveFlag) != FretFiveFlag;
            if (pressedMask == FretThreeFlag)
                return (illegalButtonMask & FretSixFlag) != FretSixFlag;
        }

        // Any mask that isn't handled above needs the held buttons to match it exactly.
        return pressedButtons == pressedMask;
    }

    public override void ApplyLeftyFlipQuaternary()
    {
        // This calls base.LoadChart rather than this class's LoadChart override, so
        // CollapseFretBits runs at most once per call.
        base.LoadChart();

        if (Input.Profile.leftyFlip && Input.Profile.IsGHLController)
            ChartNoteProcessor.CollapseFretBits(Notes);
    }

    /// <summary>
    /// The lights take (mask &gt;&gt; 3) | (mask &amp; 7), which folds six frets onto three bits;
    /// fret four (8) and fret one (1) both give 1, fret five (16) and fret two (2) give 2, and fret
    /// six (32) and fret three (4) give 4.
    /// </summary>
    protected override void AddActiveNote(Note note)
    {
        base.AddActiveNote(note);

        byte value1 = (byte)(note.FretMask >> 3);
        byte value2 = (byte)(note.FretMask & 7);
        byte bmasktoWrite = (byte)(value1 | value2);
        ControllerLights.ChangeNotifier.SetFretLights(this, note, bmasktoWrite);
    }

    protected override void PollFretsQuaternary()
    {
        if (!EnableNoteGlow)
            return;
        if (Input.Profile.isRemotePlayer)
            return;

        PressedFretMask = 0;
        if (Input.RewiredPlayer.GetButton(0))
            PressedFretMask |= FretOneFlag;
        if (Input.RewiredPlayer.GetButton(1))
            PressedFretMask |= FretFourFlag;
        if (Input.RewiredPlayer.GetButton(6))
            PressedFretMask |= FretThreeFlag;
        if (Input.RewiredPlayer.GetButton(3))
            PressedFretMask |= FretOneFlag | FretTwoFlag | FretThreeFlag;
        if (Input.RewiredPlayer.GetButton(4))
            PressedFretMask |= 49;
        if (Input.RewiredPlayer.GetButton(-22))
            PressedFretMask |= 80;

        if (PressedFretMask == 0 && Input.RewiredPlayer.GetButton(1))
        {
            PreviousButtons = 1;
            // Unlike HandleHumanInput, this fallback writes a fret flag rather than StrumFlag.
            PressedFretMask |= FretTwoFlag;
        }

        base.HandleHumanInput();
    }

    public override void ApplyLeftyFlipQuinary()
    {
        base.LoadChart();

        if (Input.Profile.leftyFlip && Input.Profile.IsGHLController)
            ChartNoteProcessor.CollapseFretBits(Notes);
    }
}
