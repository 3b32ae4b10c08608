using System.Collections.Generic;
using UnityEngine;

public abstract class BaseGuitarPlayer : BasePlayer
{
    protected float StrumLockTimer;
    protected float NoteWindowTimer;
    protected float StrumWindowTimer;
    protected float ExtraHoldTimer;
    protected float AutoStrumTimer;
    protected float AutoHoldTimer;
    private double strumRepeatWindow;
    private bool lastStrumUp;
    private double noteReleaseGrace;
    private int ghostInputCount;
    private float ghostResetTimer;
    protected ushort PreviousButtons;
    protected ushort PendingFlags;
    protected float PendingFlagsTimer;
    public float StringChangeTimer;
    protected float PreviousStrumAxis;
    [HideInInspector]
    public float StrumAxis;
    public List<Note> ActiveNotes;
    private List<double> activeNoteTimes;
    public List<Note> ReleasedNotes;
    private bool isHoldGraceActive;
    private double holdGraceStartTime;
    protected bool IsStarPowerButtonHeld;
    protected bool IsTiltActive;

    protected float MaxSustainTime = 0.084f;
    protected float MinSustainTime = 0.048f;
    protected float StrumWindowDuration = 1f;
    protected float DefaultStrumWindow = 1f;
    protected float AutoPlayDelay = 0.5f;
    private double lastStrumTime = double.MinValue;
    private double defaultReleaseGrace = 0.02;
    private double extendedReleaseGrace = 0.3;
    private int maxGhostInputs = 4;
    private float ghostResetDuration = 1f;
    protected float PendingFlagDuration = 0.025f;

    public abstract ushort OpenStrumMask { get; }

    private bool IsWithinStrumRepeat
    {
        get
        {
            return lastStrumTime + strumRepeatWindow > ControllerLights.SongTime;
        }
    }

    public override void ApplyPlayerState(PlayerState state)
    {
        base.ApplyPlayerState(state);
        if (StrumAxis != state.StrumAxis)
        {
            StringChangeTimer = 0.25f;
        }
        StrumAxis = state.StrumAxis;
    }

    public override void ResetState()
    {
        ActiveNotes?.Clear();
        activeNoteTimes?.Clear();
        ReleasedNotes?.Clear();
        StrumWindowTimer = 0f;
        ghostResetTimer = 0f;
        ghostInputCount = 0;
        FretsBetween = 0;
        PendingFlagsTimer = 0f;
        AutoStrumTimer = 0f;
        holdGraceStartTime = 0d;
        lastStrumTime = double.MinValue;

        if (!SoloTrackOnly && !NoSustains)
        {
            StrumWindowTimer = StrumWindowDuration;
        }

        base.ResetState();
    }

    public override void SavePlayerState(PlayerState state)
    {
        base.SavePlayerState(state);
        state.StrumAxis = StrumAxis;
    }

    protected override void Start()
    {
        if (NoSustains)
        {
            ScaleHitWindow = true;
            TimeOffset = 0f;
            BaseHitWindow = 0.0525f;
            MaxSustainTime = 0.066f;
            MinSustainTime = BaseHitWindow * 2f / 3f;
            StrumWindowDuration = BaseHitWindow * 2f / 2.5f;
            DefaultStrumWindow = StrumWindowDuration;
            trackSidebarLeft.SetMode(SidebarMode.PrecisionMode);
            trackSidebarRight.SetMode(SidebarMode.PrecisionMode);
        }
        else if (SoloTrackOnly)
        {
            trackSidebarLeft.SetMode(SidebarMode.DrunkMode);
            trackSidebarRight.SetMode(SidebarMode.DrunkMode);
        }

        if (NoStarPowers)
        {
            maxGhostInputs = 0;
        }

        StopOnHit = true;

        ActiveNotes = new List<Note>(5);
        ReleasedNotes = new List<Note>(5);
        activeNoteTimes = new List<double>(5);

        base.Start();

        defaultReleaseGrace = GameOptions.NoteReleaseGrace.GetFloatSecond;
        strumRepeatWindow = GameOptions.StrumRepeatWindow.GetFloatSecond;

        if (Input.Profile.IsGamepadMode() || InstantSwitch)
        {
            strumRepeatWindow = 0d;
        }
    }

    protected void RemoveFinishedNotes()
    {
        for (int i = 0; i < ActiveNotes.Count; i++)
        {
            Note n = ActiveNotes[i];

            if (n.TickLength == 0 && n.HoldTime <= 0f)
            {
                RetireNote(n, i);
                i--;
            }
        }
    }

    protected void RetireNote(Note note, int index)
    {
        neckController.OnSustainChanged(note.FretMask);
        note.IsReleased = true;

        if (note.TickLength > 0)
        {
            note.IsHeld = false;
        }

        ActiveNotes.RemoveAt(index);
        activeNoteTimes.RemoveAt(index);

        if (note.TickLength == 0)
        {
            ReleasedNotes.Add(note);
        }

        if (!note.IsSustainComplete && SuddenNotes)
        {
            BreakCombo(false);
        }

        if (note.TickLength > ControllerLights.SustainThreshold && ActiveNotes.Count == 0)
        {
            BassAudioManager.Instance.SetInstrumentLevel(Input.Profile.ChartInstrument, false, -1f);
            InstrumentMuted = true;
        }
    }

    protected void UpdateNoteHits()
    {
        if (ActiveNotes == null)
        {
            return;
        }

        if (ActiveNotes.Count == 0)
        {
            StringChangeTimer = 0f;
            if (ReleasedNotes.Count == 0)
            {
                return;
            }
        }

        bool hasStarNote = false;

        for (int hitIndex = 0; hitIndex < ActiveNotes.Count; hitIndex++)
        {
            Note parsingNote = ActiveNotes[hitIndex];
            if (parsingNote != null)
            {
                if (!hasStarNote)
                {
                    hasStarNote = parsingNote.IsStarPower;
                }

                if (ControllerLights.SongTick > parsingNote.Tick && parsingNote.TickLength > 0)
                {
                    int amt;

                    if (parsingNote.TickLength <= ControllerLights.SustainThreshold)
                    {
                        amt = parsingNote.TickLength;
                        parsingNote.IsSustainComplete = true;
                        parsingNote.TickLength = 0;
                    }
                    else
                    {
                        amt = (int)(ControllerLights.SongTick - parsingNote.Tick);
                        parsingNote.TickLength -= amt;
                        if (parsingNote.TickLength < 0)
                        {
                            amt += parsingNote.TickLength;
                            parsingNote.TickLength = 0;
                        }
                    }

                    ScoreSustain(ControllerLights.ConvertSustainTicks(ref amt, parsingNote.TickLength));
                    if (!parsingNote.IsSustainComplete)
                    {
                        parsingNote.TickLength += amt;
                    }

                    parsingNote.Tick = ControllerLights.SongTick - (uint)amt;
                }

                parsingNote.HoldTime -= ControllerLights.FrameTime;

                if (!CanSustainNote(parsingNote) && !parsingNote.IsExtendedSustain
                    || (parsingNote.FretMask & PressedFretMask) != parsingNote.FretMask
                    && (parsingNote.FretMask & OpenStrumMask) == 0)
                {
                    if (ControllerLights.SongTime > activeNoteTimes[hitIndex] + noteReleaseGrace)
                    {
                        RetireNote(parsingNote, hitIndex);
                        hitIndex--;
                    }
                }
                else
                {
                    activeNoteTimes[hitIndex] = ControllerLights.SongTime;
                }
            }
        }

        if (hasStarNote && StringChangeTimer > 0f && !GlobalVariables.Instance.IsPracticeMode)
        {
            GainStarPower(ControllerLights.GetStarPowerGain(), false);
        }
    }

    protected void RemoveExpiredReleasedNotes()
    {
        for (int i = ReleasedNotes.Count - 1; i >= 0; --i)
        {
            Note outdatedNote = ReleasedNotes[i];

            if (ControllerLights.SongTime > outdatedNote.EndTime + BaseHitWindow)
            {
                ReleasedNotes.RemoveAt(i);
            }
        }
    }

    protected override float ApplyModifier(float window)
    {
        window *= 1000f;
        return (float)(0.55238 * window + 42d) / 1000f;
    }

    public override void ProcessMissedNote(Note note)
    {
        ghostInputCount = 0;
        ghostResetTimer = ghostResetDuration;
        base.ProcessMissedNote(note);
    }

    protected virtual bool IsStrumAllowed()
    {
        return !HiddenNotes || AutoHoldTimer > 0f || HiddenNotes && CurrentCombo == 0 && AutoStrumTimer <= 0f;
    }

    protected override void OnNoteHit(Note note)
    {
        bool found = false;

        foreach (Note previous in StrikeCore.EnumerableRanges.EnumerateRange<Note>(NoteBuffer, 0, NotesAddedCount - 1))
        {
            if (previous.Tick > note.Tick)
            {
                break;
            }

            Note.ChordEnumerator chordNotes = previous.Chord.GetEnumerator();
            while (chordNotes.MoveNext())
            {
                Note n = chordNotes.Current;
                if (n == note)
                {
                    found = true;
                    break;
                }

                if (!n.IsResolved && n.Tick != note.Tick)
                {
                    ProcessMissedNote(n);
                }
            }

            if (found)
            {
                break;
            }
        }

        LastTimingOffset = (float)(note.Time - ControllerLights.SongTime);
        UpdateAccuracyDisplay();
        ghostInputCount = 0;
        ghostResetTimer = ghostResetDuration;

        if (note.IsStrummable && IsStrumAllowed())
        {
            if (StrumLockTimer > 0f)
            {
                NoteWindowTimer = MinSustainTime;
            }
            else if (NoSustains)
            {
                NoteWindowTimer = note.Time + HitWindowWidth / 2f - (float)ControllerLights.SongTime;
            }
            else
            {
                NoteWindowTimer = 0.096f;
            }

            AutoHoldTimer = NoteWindowTimer;
        }

        if (HiddenNotes && note.IsStrummable)
        {
            AutoStrumTimer = AutoPlayDelay;
        }

        if (note.IsTap || IsStrumAllowed() && note.IsStrummable)
        {
            StrumLockTimer = 0f;
        }

        if (ActiveNotes.Count > 0 && !note.IsExtendedSustain)
        {
            foreach (Note n in ActiveNotes)
            {
                if (n.TickLength <= ControllerLights.SustainThreshold)
                {
                    n.HoldTime = 0f;
                }

                n.IsReleased = true;
                n.IsHeld = false;
                ReleasedNotes.Add(n);
            }

            ActiveNotes.Clear();
            activeNoteTimes.Clear();
            neckController.ClearPendingNotes();
        }

        Note.ChordEnumerator chord = note.Chord.GetEnumerator();
        while (chord.MoveNext())
        {
            chord.Current.WasHit = true;
        }

        if (InstrumentMuted)
        {
            BassAudioManager.Instance.SetInstrumentLevel(Input.Profile.ChartInstrument, true, -1f);
            InstrumentMuted = false;
        }

        base.OnNoteHit(note);

        chord = note.Chord.GetEnumerator();
        while (chord.MoveNext())
        {
            Note n = chord.Current;
            ScoreNote(n, 50);

            if (n.HoldTime > 0f)
            {
                AddActiveNote(n);
            }

            neckController.HandleNoteEvent(n, AnimateHits, IsStarPowerEnabled);
        }
    }

    protected virtual void AddActiveNote(Note note)
    {
        for (int hitIndex = 0; hitIndex < ActiveNotes.Count; hitIndex++)
        {
            Note parsingNote = ActiveNotes[hitIndex];
            if ((parsingNote.FretMask & note.FretMask) != 0)
            {
                RetireNote(parsingNote, hitIndex);
                hitIndex--;
            }
        }

        ActiveNotes.Add(note);
        activeNoteTimes.Add(ControllerLights.SongTime);
        note.IsHeld = true;

        float notedistance = (float)(note.Time - ControllerLights.SongTime);
        note.HoldTime += notedistance;
    }

    protected override void Update()
    {
        if (!isHoldGraceActive && ControllerLights.IsPaused)
        {
            noteReleaseGrace = extendedReleaseGrace;
            isHoldGraceActive = true;
            holdGraceStartTime = ControllerLights.SongTime;
        }

        if (isHoldGraceActive && ControllerLights.SongTime >= noteReleaseGrace + holdGraceStartTime)
        {
            noteReleaseGrace = defaultReleaseGrace;
            isHoldGraceActive = false;
        }

        if (ghostResetTimer > 0f)
        {
            ghostResetTimer -= Time.deltaTime;
            if (ghostResetTimer <= 0f)
            {
                ghostResetTimer = 0f;
            }
        }

        if (NoteWindowTimer > 0f)
        {
            NoteWindowTimer -= Time.deltaTime;
        }

        if (PendingFlagsTimer > 0f)
        {
            PendingFlagsTimer -= Time.deltaTime;
            if (PendingFlagsTimer <= 0f)
            {
                PendingFlags = 0;
                PendingFlagsTimer = 0f;
            }
        }

        if (StrumLockTimer > 0f)
        {
            StrumLockTimer -= Time.deltaTime;
            if (StrumLockTimer <= 0f)
            {
                BreakCombo(true);
                StrumLockTimer = 0f;
            }
        }

        if (StrumWindowTimer > 0f)
        {
            if (NoSustains || SoloTrackOnly)
            {
                StrumWindowTimer -= Time.deltaTime;
                if (StrumWindowTimer <= 0f)
                {
                    StrumWindowTimer = 0f;
                }
            }
        }

        if (SoloTrackOnly && ExtraHoldTimer > 0f)
        {
            ExtraHoldTimer -= Time.deltaTime;
            if (ExtraHoldTimer <= 0f)
            {
                ExtraHoldTimer = 0f;
            }
        }

        if (HiddenNotes && AutoStrumTimer > 0f)
        {
            AutoStrumTimer -= Time.deltaTime;
            if (AutoStrumTimer <= 0f)
            {
                AutoStrumTimer = 0f;
            }
        }

        if (HiddenNotes && AutoHoldTimer > 0f)
        {
            AutoHoldTimer -= Time.deltaTime;
            if (AutoHoldTimer <= 0f)
            {
                AutoHoldTimer = 0f;
            }
        }

        base.Update();

        RemoveFinishedNotes();
        ProcessStrumHits();
        UpdateNoteHits();
        RemoveExpiredReleasedNotes();

        if (StringChangeTimer > 0f)
        {
            StringChangeTimer -= Time.deltaTime;
        }

        if (!ControllerLights.IsPaused)
        {
            noteRenderer.notes = ActiveNotes;
        }
    }

    protected override void HandleHumanInput()
    {
        float tiltAxis = Input.RewiredPlayer.GetAxis(7);
        bool starPowerButton = Input.RewiredPlayer.GetButton(6);

        if (ControllerLights.IsStarPowerActive)
        {
            if (starPowerButton)
            {
                IsStarPowerButtonHeld = true;
            }

            if (Input.Profile.tilt && tiltAxis >= 1f)
            {
                IsTiltActive = true;
            }
        }
        else
        {
            if (!starPowerButton)
            {
                IsStarPowerButtonHeld = false;
            }

            if (tiltAxis < 0.75f)
            {
                IsTiltActive = false;
            }
        }

        if (CanActivateStarPower)
        {
            if (!IsStarPowerButtonHeld && starPowerButton || !IsTiltActive && Input.Profile.tilt && tiltAxis >= 1f)
            {
                ActivateStarPower();
            }
        }

        bool strummed = false;
        bool strumUp = true;

        if (Input.Profile.IsGamepadMode() && StrumLockTimer == 0f)
        {
            if (Input.RewiredPlayer.GetButtonDown(5))
            {
                PressedFretMask |= OpenStrumMask;
            }
            if (Input.RewiredPlayer.GetButtonDown(14))
            {
                PressedFretMask |= OpenStrumMask;
            }
            strummed = PressedFretMask > ReleasedFrets;
        }

        if (!Input.Profile.IsGamepadMode())
        {
            if (Input.RewiredPlayer.GetButtonDown(5))
            {
                strummed = true;
                strumUp = true;
            }
            if (Input.RewiredPlayer.GetButtonDown(14))
            {
                strummed = true;
                strumUp = false;
            }
        }

        if (CountdownTimer.isRunning)
        {
            strummed = false;
        }

        StrumAxis = Input.RewiredPlayer.GetAxis(17);

        if (Input.RewiredPlayer.GetButton(30))
        {
            StrumAxis = 1f;
        }

        Note nextNote;
        int chordCount;

        if (ActiveNotes.Count > 0 && AllowStarPower)
        {
            if (!InstrumentMuted)
            {
                float pitch = Mathf.Abs(StrumAxis);
                BassAudioManager.Instance.SetInstrumentPitch(Input.Profile.ChartInstrument, pitch);
            }
        }
        else if (!InstrumentMuted)
        {
            BassAudioManager.Instance.SetInstrumentPitch(Input.Profile.ChartInstrument, 0f);
        }

        if (StrumAxis != PreviousStrumAxis)
        {
            StringChangeTimer = 0.25f;
        }

        if (Input.RewiredPlayer.GetButtonDown(30))
        {
            StringChangeTimer = 0.75f;
        }

        PreviousStrumAxis = StrumAxis;
        ReleasedFrets = PressedFretMask;

        if (PressedFretMask == 0)
        {
            PressedFretMask |= OpenStrumMask;
        }

        if (NotesAddedCount > 0)
        {
            nextNote = NoteBuffer[0];
        }
        else
        {
            nextNote = ChordHelpers.FindNextNote<Note>(Notes, ControllerLights.SongTick, NoteIndex);
        }

        chordCount = ChordHelpers.CountChordNotes<Note>(Notes, nextNote, NoteIndex);

        if (PressedFretMask != PreviousButtons)
        {
            if (nextNote != null && chordCount > 0)
            {
                ushort chordMask = nextNote.ChordMask;
                int newFrets = PreviousButtons & PressedFretMask;
                newFrets = PressedFretMask ^ newFrets;
                newFrets &= ~PendingFlags;

                if (CurrentCombo > 0 && PressedFretMask != OpenStrumMask && PressedFretMask != chordMask && newFrets != 0 && (chordMask & newFrets) == 0)
                {
                    ghostInputCount++;
                    FretsBetween++;
                }

                int previousFrets = PreviousButtons & ~OpenStrumMask;
                int currentFrets = PressedFretMask & ~OpenStrumMask;
                int changedFrets = previousFrets ^ currentFrets;
                changedFrets &= PreviousButtons;

                if (changedFrets != 0)
                {
                    PendingFlags |= (ushort)changedFrets;
                    PendingFlagsTimer = PendingFlagDuration;
                }

                if (PendingFlagsTimer <= 0f)
                {
                    PendingFlags = 0;
                }
            }

            PreviousButtons = PressedFretMask;

            if (SoloTrackOnly && nextNote != null)
            {
                if (nextNote.IsNaturalHopo || nextNote.IsForcedHopo && (CurrentCombo != 0 || GlobalVariables.Instance.IsPracticeMode && !FcIndicatorHidden))
                {
                    if (CanSustainNote(nextNote) && nextNote.IsStrummable && !nextNote.HasExtraHold)
                    {
                        nextNote.HasExtraHold = true;
                        ExtraHoldTimer = nextNote.Time - (float)ControllerLights.SongTime;
                    }
                }
            }

            StrumWindowTimer = StrumWindowDuration;
        }

        if (InstantSwitch)
        {
            if (!NoStarPowers && !HiddenNotes || ((NoStarPowers || HiddenNotes) && (nextNote != null && !nextNote.IsStrummable) || CurrentCombo == 0))
            {
                strummed = true;
            }
        }

        if (strummed)
        {
            if (strumUp != lastStrumUp || !IsWithinStrumRepeat)
            {
                lastStrumTime = ControllerLights.SongTime;
                lastStrumUp = strumUp;

                if (IsStrumAllowed() && NoteWindowTimer > 0f)
                {
                    StrumLockTimer = 0f;
                    if (NoSustains)
                    {
                        NoteWindowTimer = 0f;
                        return;
                    }
                }
                else
                {
                    if (IsStrumAllowed() || HiddenNotes && nextNote != null && nextNote.IsTap)
                    {
                        StrumWindowTimer = DefaultStrumWindow;
                    }

                    if (StrumLockTimer > 0f)
                    {
                        BreakCombo(true);
                    }

                    bool inWindow = false;
                    if (nextNote != null)
                    {
                        double halfWindow = HitWindowWidth / 2d;
                        double untilNote = nextNote.Time - ControllerLights.SongTime;
                        float earliest = (float)(untilNote - halfWindow);
                        float latest = (float)(untilNote + halfWindow);

                        if (earliest <= MinSustainTime)
                        {
                            StrumLockTimer = Mathf.Min(latest, MaxSustainTime);
                            inWindow = true;
                        }
                    }

                    if (!inWindow)
                    {
                        StrumLockTimer = MinSustainTime;
                    }
                }
            }
        }
    }

    private void ProcessStrumHits()
    {
        if (NotesAddedCount > 0)
        {
            NoteWindowTimer = 0f;
            int hitIndex = 0;

            while (hitIndex < NotesAddedCount)
            {
                Note note = NoteBuffer[hitIndex];

                if (!note.IsResolved)
                {
                    bool canHit = false;
                    if (!NoSustains && !NoStarPowers)
                    {
                        canHit = true;
                    }
                    else if (ghostInputCount <= maxGhostInputs)
                    {
                        canHit = true;
                    }

                    if (StrumWindowTimer > 0f && canHit)
                    {
                        if (note.IsNaturalHopo && ((!FcIndicatorHidden ? IsFirstNote() : !HasCombo()) || IsFirstNote()) || note.IsForcedHopo && IsFirstNote() && (HasCombo() || IsPracticeAssist()))
                        {
                            if (CanSustainNote(note) || SoloTrackOnly && ExtraHoldTimer > 0f && note.HasExtraHold)
                            {
                                StrumWindowTimer = 0f;
                                OnNoteHit(note);
                                return;
                            }
                        }
                    }

                    if (note.IsTap || note.IsStrummable && IsStrumAllowed())
                    {
                        if (StrumLockTimer > 0f)
                        {
                            if (IsFirstNote() || !HasCombo())
                            {
                                if (CanSustainNote(note))
                                {
                                    OnNoteHit(note);
                                    return;
                                }
                            }
                        }
                    }
                }

                hitIndex++;
            }

            bool IsFirstNote() => hitIndex == 0;
        }

        bool HasCombo() => CurrentCombo != 0;

        bool IsPracticeAssist() => GlobalVariables.Instance.IsPracticeMode && !FcIndicatorHidden;
    }

    protected override void HandleBotInput()
    {
        ushort heldMask = 0;
        Note nextNote;

        foreach (Note activeNote in ActiveNotes)
        {
            if (activeNote.IsExtendedSustain)
            {
                heldMask |= activeNote.FretMask;
            }
        }

        if (NotesAddedCount == 0)
        {
            return;
        }

        nextNote = NoteBuffer[0];
        ushort noteMask = nextNote.HasLinkedNotes ? nextNote.ChordMask : nextNote.FretMask;
        PressedFretMask = heldMask;

        ColorConverter.FretMaskEnumerable frets = ColorConverter.GetFretBits(noteMask).GetEnumerator();
        while (frets.MoveNext())
        {
            ushort fret = (ushort)frets.Current;
            PressedFretMask |= fret;
        }

        if (nextNote.IsHopo() && CurrentCombo > 0)
        {
            StrumWindowTimer = StrumWindowDuration;
            return;
        }

        StrumLockTimer = MaxSustainTime;
    }

    protected override bool CanSustainNote(Note note)
    {
        ushort availableMask = PressedFretMask;

        if (note.IsExtendedSustain)
        {
            ushort releasedMask;

            if (ActiveNotes.Count > 0)
            {
                foreach (Note activeNote in ActiveNotes)
                {
                    if (activeNote.IsExtendedSustain)
                    {
                        availableMask &= (ushort)~activeNote.FretMask;
                    }
                }

                if (availableMask == 0 && note.FretMask == OpenStrumMask)
                {
                    return true;
                }

                if (availableMask != PressedFretMask && CanHitNote(note, availableMask))
                {
                    return true;
                }
            }

            releasedMask = availableMask;

            if (ReleasedNotes.Count > 0)
            {
                foreach (Note releasedNote in ReleasedNotes)
                {
                    if (releasedNote.IsExtendedSustain)
                    {
                        releasedMask &= (ushort)~releasedNote.FretMask;
                    }
                }

                if (releasedMask != availableMask && CanHitNote(note, releasedMask))
                {
                    return true;
                }
            }
        }

        return CanHitNote(note, PressedFretMask);
    }

    protected override void BreakCombo(bool overstrum)
    {
        if (overstrum)
        {
            if (InstantSwitch)
            {
                return;
            }

            if (!HasPendingNote && ActiveNotes.Count == 0)
            {
                return;
            }

            if (IsStrumAllowed() && CurrentCombo > 0 && NotesAddedCount > 0 && NoteBuffer[0].IsStrummable)
            {
                return;
            }

            if (ActiveNotes.Count > 0)
            {
                foreach (Note n in ActiveNotes)
                {
                    n.IsReleased = true;
                    n.IsHeld = false;
                }

                ActiveNotes.Clear();
                activeNoteTimes.Clear();
                neckController.ClearPendingNotes();
            }

            SfxManager.PlayRandomDrum();
            Overstrums++;
        }

        ghostInputCount = 0;
        ghostResetTimer = ghostResetDuration;

        if (!InstrumentMuted && ActiveNotes.Count == 0)
        {
            BassAudioManager.Instance.SetInstrumentLevel(Input.Profile.ChartInstrument, false, -1f);
            InstrumentMuted = true;
        }

        base.BreakCombo(overstrum);
    }

    protected override void ProcessNotes()
    {
        base.ProcessNotes();

        if (ActiveNotes == null)
        {
            return;
        }

        if (NoSustains)
        {
            MinSustainTime = HitWindowWidth / 3f;
            StrumWindowDuration = HitWindowWidth / 3f;
            DefaultStrumWindow = StrumWindowDuration;
        }

        foreach (Note n in ActiveNotes)
        {
            n.Time = (float)ControllerLights.SongTime;
        }
    }

    protected virtual void InitializePlayer()
    {
    }

    protected virtual void PollFretsPrimary()
    {
    }

    protected virtual void PollFretsAlternate()
    {
    }

    protected virtual void PollFretsTertiary()
    {
    }

    protected virtual void PollFretsQuaternary()
    {
    }

    protected virtual bool CanHitNote2(Note note, ushort pressedMask)
    {
        return false;
    }

    protected virtual void SendFretState(Note note)
    {
    }

    protected virtual void SendStrumState(Note note)
    {
    }

    protected virtual void OnPlayerReset()
    {
    }

    public virtual void ApplyLeftyFlipSecondary()
    {
    }

    public virtual void ApplyLeftyFlipTertiary()
    {
    }

    public virtual void ApplyLeftyFlipQuaternary()
    {
    }

    public virtual void ApplyLeftyFlipQuinary()
    {
    }

    public virtual ushort StrumCode()
    {
        return 0;
    }

    public virtual ushort TapCode()
    {
        return 0;
    }

    public virtual ushort SliderCode()
    {
        return 0;
    }
}
