/// <summary>
/// Turns a five-fret controller and an open-strum button into a bitmask and decides whether that
/// mask hits a note. HandleHumanInput rebuilds PressedFretMask from the buttons on each call and
/// then hands off to the base player. CanHitNote compares the pressed mask with the note's chord or
/// fret mask. It allows extra held frets only under rules that depend on whether the note is a tap
/// and on SoloTrackOnly. AddActiveNote adds controller-light notification after the base
/// bookkeeping.
/// </summary>
public sealed class GuitarPlayer : BaseGuitarPlayer
{
    public const ushort FretGreen = 1;
    public const ushort FretRed = 2;
    public const ushort FretYellow = 4;
    public const ushort FretBlue = 8;
    public const ushort FretOrange = 16;
    public const ushort StrumFlag = 64;

    /// <summary>
    /// Returns the single lowest set fret bit, or 0 for an empty mask; the strum bit is tested
    /// first, so any mask containing 64 yields 64 even though it is numerically highest, e.g. 6
    /// gives 2.
    /// </summary>
    private static int LowestFret(int mask)
    {
        if ((mask & StrumFlag) != 0)
        {
            return StrumFlag;
        }

        if ((mask & FretGreen) != 0)
        {
            return FretGreen;
        }

        if ((mask & FretRed) != 0)
        {
            return FretRed;
        }

        if ((mask & FretYellow) != 0)
        {
            return FretYellow;
        }

        if ((mask & FretBlue) != 0)
        {
            return FretBlue;
        }

        if ((mask & FretOrange) != 0)
        {
            return FretOrange;
        }
        return 0;
    }

    protected override bool CanHitNote(Note note, ushort pressedMask)
    {
        // Notes with linked notes are judged against the whole chord rather than their own fret.
        var targetMask = note.HasLinkedNotes ? note.ChordMask : note.FretMask;
        if (pressedMask == targetMask)
        {
            return true;
        }

        if (note.IsHopoOrTap)
        {
            if (note.IsTap)
            {
                // diff holds every mismatched bit, so pressedMask - diff equals targetMask only
                // when pressed is a superset of target: pressed 6, target 2 gives diff 4 and 6 - 4
                // = 2.
                var diff = pressedMask ^ targetMask;
                // With SoloTrackOnly, extra frets above the target's highest fret go through the
                // superset test (target 2, pressed 6 passes); otherwise extras must lie below the
                // target's lowest fret.
                if (SoloTrackOnly && diff > HighestFret(targetMask))
                {
                    if (pressedMask == OpenStrumMask && targetMask != OpenStrumMask)
                    {
                        return false;
                    }
                    return pressedMask - diff == targetMask;
                }
                else
                {
                    var lowestFret = LowestFret(targetMask);
                    if (diff > lowestFret)
                    {
                        return false;
                    }
                    return pressedMask - diff == targetMask;
                }
            }
        }
        else if (SoloTrackOnly)
        {
            var otherOverlap = pressedMask & ~targetMask;
            // For a single-fret target this is every lower fret, e.g. target 4 gives 3.
            var lowerFrets = targetMask - 1;
            if (pressedMask != targetMask && (pressedMask & targetMask) == targetMask)
            {
                if (pressedMask == OpenStrumMask && targetMask != OpenStrumMask)
                {
                    return false;
                }
                if ((pressedMask & OpenStrumMask) != 0 && pressedMask != OpenStrumMask && targetMask == OpenStrumMask)
                {
                    return false;
                }
                // Extra frets that all sit above the target are accepted: target 4, pressed 12
                // gives overlap 8 and no lower bits.
                if (otherOverlap > targetMask && (pressedMask & lowerFrets) == 0)
                {
                    return true;
                }
                // Extra frets below the target are accepted: target 4, pressed 5 gives overlap 1.
                if (otherOverlap < targetMask)
                {
                    return true;
                }
                if (otherOverlap > 0)
                {
                    return false;
                }
            }
        }
        else
        {
            if (pressedMask == OpenStrumMask && targetMask != OpenStrumMask)
            {
                return false;
            }
            if ((pressedMask & OpenStrumMask) != 0 && pressedMask != OpenStrumMask && targetMask == OpenStrumMask)
            {
                return false;
            }
            // Accepts a strict superset whose extra bits sit below the target: target 4, pressed 7
            // passes (diff 3), but pressed 12 fails (diff 8).
            if (pressedMask > targetMask && (pressedMask & targetMask) == targetMask && (pressedMask ^ targetMask) < targetMask)
            {
                return true;
            }
        }
        // Non-tap HOPO notes, and any case not accepted above, need an exact match.
        return pressedMask == targetMask;
    }

    public override ushort OpenStrumMask
    {
        get
        {
            return StrumFlag;
        }
    }

    public GuitarPlayer()
    {
    }

    /// <summary>
    /// Mirror of LowestFret from orange downward; the strum bit is returned only when no fret bit
    /// is set.
    /// </summary>
    private static int HighestFret(int mask)
    {
        if ((mask & FretOrange) != 0)
        {
            return FretOrange;
        }

        if ((mask & FretBlue) != 0)
        {
            return FretBlue;
        }

        if ((mask & FretYellow) != 0)
        {
            return FretYellow;
        }

        if ((mask & FretRed) != 0)
        {
            return FretRed;
        }

        if ((mask & FretGreen) != 0)
        {
            return FretGreen;
        }

        if ((mask & StrumFlag) != 0)
        {
            return StrumFlag;
        }
        return 0;
    }

    protected override void AddActiveNote(Note note)
    {
        base.AddActiveNote(note);
        ControllerLights.ChangeNotifier.OnNoteHit(this, note, note.FretMask);
    }

    protected override void HandleHumanInput()
    {
        // Both early returns also skip base.HandleHumanInput.
        if (!EnableNoteGlow)
        {
            return;
        }

        if (Input.Profile.isRemotePlayer)
        {
            return;
        }

        // Cleared on every call so released buttons drop out of the mask.
        PressedFretMask = 0;
        if (Input.RewiredPlayer.GetButton(0))
        {
            PressedFretMask |= FretGreen;
        }

        if (Input.RewiredPlayer.GetButton(1))
        {
            PressedFretMask |= FretRed;
        }

        if (Input.RewiredPlayer.GetButton(2))
        {
            PressedFretMask |= FretYellow;
        }

        if (Input.RewiredPlayer.GetButton(3))
        {
            PressedFretMask |= FretBlue;
        }

        if (Input.RewiredPlayer.GetButton(4))
        {
            PressedFretMask |= FretOrange;
        }

        // Button 8 counts as open strum only when no fret is held, and it also resets
        // PreviousButtons.
        if (PressedFretMask == 0 && Input.RewiredPlayer.GetButton(8))
        {
            PreviousButtons = 0;
            PressedFretMask |= StrumFlag;
        }

        base.HandleHumanInput();
    }
}
