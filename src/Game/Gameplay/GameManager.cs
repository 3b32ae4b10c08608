using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>The gameplay clock and the owner of the players of a song.</summary>
public class GameManager : MonoBehaviour
{
    public static GameManager Instance;

    public ChartData Chart;
    public BasePlayer[] Players = new BasePlayer[0];
    public StarProgress Stats;
    public GameObject SectionSelectMenu;
    public PauseMenu PauseMenu;
    public PracticeUI PracticeUI;
    /// <summary>The player rig of each controller kind that the scene offers; PrefabFor chooses among them.</summary>
    public GameObject FiveFretPrefab;
    public GameObject SixFretPrefab, DrumsPrefab;
    public EndOfSong Results;
    public MusicVideo Video;
    public ProgressTracker ProgressTracker;
    public NoteTrack NoteTrack = new NoteTrack();
    public float SongTime { get; set; }
    public bool IsPaused;
    public bool SongEnded;
    public bool RestartPending;
    public int PauseCount;
    public uint PracticeStartTick, PracticeEndTick, APositionTick, BPositionTick;
    public double songTotalTime;
    public double stimVideoPlayedTime;

    public float DeltaTime => Time.deltaTime;
    public uint CurrentTick => Chart.TimeToTick((float)SongTime, false);

    /// <summary>The video latency, as the offset of the notes' shown time from the song time.</summary>
    public float CalibrationOffset => -GameOptions.VideoLatency.CurrentValue / 1000f;
    public double TimeInGreenNotes => SongTime + CalibrationOffset;

    /// <summary>
    /// The first rig that exists. Empty slots are null.
    /// </summary>
    public BasePlayer PracticePlayer => Array.Find(Players, player => player != null);

    public bool IsStarPowerActive
    {
        get
        {
            foreach (BasePlayer player in Players)
                if (player != null && player.StarPowerActive) return true;
            return false;
        }
    }

    public int CurrentSectionIndex
    {
        get
        {
            int index = -1;
            uint tick = CurrentTick;
            // Assumes the sections are in tick order. Before the first section the index is -1.
            for (int i = 0; i < Chart.Sections.Count && Chart.Sections[i].Tick <= tick; i++)
                index = i;
            return index;
        }
    }

    void Awake()
    {
        // Each gameplay scene replaces the instance. Unlike GlobalVariables, nothing survives a
        // reload.
        Instance = this;
        ProgressTracker = new ProgressTracker(this);
    }

    /// <summary>Star power drained in this frame: a full bar lasts 32 beats.</summary>
    public float GetStarPowerDrain()
    {
        uint tick = CurrentTick;
        // For example, at 120 BPM a beat is 0.5 s, so a full bar lasts 16 s and a 0.016 s frame
        // drains 0.001.
        float secondsPerBeat = Chart.TimeBetween(tick, tick + (uint)Chart.Resolution);
        return DeltaTime / (secondsPerBeat * 32f);
    }

    /// <summary>The chart time at which the song ends: its end event, else a second after the last note.</summary>
    public float EndTime;

    /// <summary>The rig for a profile's controller and instrument, or null where this scene has none.</summary>
    public GameObject PrefabFor(NetPlayerProfile profile)
    {
        switch (profile.controllerType.GetControllerType)
        {
            case StrikeCore.ControllerType.FiveFret:
                // A five-fret controller plays only instruments below GHLGuitar, and a GHL
                // controller plays only GHLGuitar to GHLCoop.
                return profile.instrument < StrikeCore.Instrument.GHLGuitar ? FiveFretPrefab : null;
            case StrikeCore.ControllerType.GHLiveGuitar:
                return profile.instrument >= StrikeCore.Instrument.GHLGuitar && profile.instrument <= StrikeCore.Instrument.GHLCoop ? SixFretPrefab : null;
            case StrikeCore.ControllerType.Drums:
            case StrikeCore.ControllerType.FiveLaneDrums:
                return profile.IsDrumsInstrument ? DrumsPrefab : null;
            default:
                return null;
        }
    }

    /// <summary>Loads the current song's chart, makes a player for each joined slot that has a rig, loads the stems and starts the song.</summary>
    void Start()
    {
        SongEntry song = GlobalVariables.Instance.CurrentSong;
        Chart = ChartData.Load(song.ChartPath);
        var players = new List<BasePlayer>();
        // Reset before the per-player maximum, so the previous song's end does not carry over.
        EndTime = 0f;
        foreach (PlayerControl control in GlobalVariables.Instance.Players)
        {
            GameObject prefab = control.IsActive ? PrefabFor(control.Profile) : null;
            if (prefab == null) continue;
            while (players.Count < control.PlayerIndex) players.Add(null); // indexed by slot (the lobby's, online)
            GameObject rig = Instantiate(prefab);
            rig.name = "Player " + (control.PlayerIndex + 1);
            // After padding, Count equals the slot index, so slot 2 sits at x = 6.
            rig.transform.localPosition = new Vector3(players.Count * 3f, 0f, 0f);
            BasePlayer player = rig.GetComponent<BasePlayer>();
            player.Input = control;
            rig.SetActive(true);
            player.LoadChart();
            Stats.AddProgressFromZero(player.CalculateBaseScore());
            if (player.Notes != null && player.Notes.Count > 0)
                EndTime = Mathf.Max(EndTime, player.Notes[player.Notes.Count - 1].EndTime + 1f);
            players.Add(player);
        }
        Players = players.ToArray();
        SectionMarker end = Chart.Sections.Find(section => section.Name == "_endofsong");
        // A chart end event wins. Otherwise one is added, so the sections always end with
        // "_endofsong".
        if (end != null) EndTime = end.Time;
        else Chart.Sections.Add(new SectionMarker { Tick = Chart.TimeToTick(EndTime, false), Time = EndTime, Name = "_endofsong" });
        if (CHNetManager.Instance.IsOnline && GlobalVariables.Instance.Settings.IsDirty) // online, the song plays at the lobby's speed
            GameOptions.SongSpeed.CurrentValue = GlobalVariables.Instance.Settings.SongSpeed;
        BassAudioManager.Instance.LoadSong(song, !GameOptions.SongSpeed.IsPresetValue);
        // The song's listed length, else the longer of the audio and the chart end.
        songTotalTime = song.Length > 0 ? song.Length : Math.Max(BassAudioManager.Instance.TotalLength, EndTime);
        Video.PrepareVideo();
        if (GlobalVariables.Instance.IsPracticeMode && Players.Length > 0) StartPractice();
        if (!CHNetManager.Instance.IsOnline) // online, the lobby's start message starts the song (GameplayPlayerSync)
            StartSong();
    }

    void Update()
    {
        foreach (BasePlayer player in Players) // a player who left the lobby has no profile: their rig goes
            if (player != null && player.gameObject.activeSelf && !player.Input.IsActive) player.gameObject.SetActive(false);
        // Nothing advances until a rig exists, and nothing advances after the song has ended.
        if (Players.Length == 0 || SongEnded) return;
        if (GlobalVariables.Instance.IsPracticeMode && CurrentTick >= PracticeEndTick) // practice: past B (or the song's end) the section again from A
        {
            if (IsPaused) RestartPending = true; // Resume restarts it
            else
            {
                ResetPracticeState();
                SeekToPracticeStart();
            }
        }
        // While paused, SongTime stays at the held position.
        if (IsPaused) return;
        SongTime = (float)BassAudioManager.Instance.GetPlaybackPosition();
        if (SongTime >= EndTime && !GlobalVariables.Instance.IsPracticeMode)
        {
            // Set first so that later frames return early, and the results and high score happen
            // once.
            SongEnded = true;
            VersusScoring.BuildPlayerStats(Chart, Players);
            VersusScoring.ComputeTeamTotals();
            KeepHighScore();
            Results.Show(this, false);
        }
    }

    /// <summary>Keeps the players' score (with solo bonuses, as the HUD counts it) as the song's high score for their score key
    /// when it beats it, unless the score may not be saved (modifiers, pauses, a bot) or this is practice.</summary>
    void KeepHighScore()
    {
        // Practice and disabled scores keep nothing.
        if (GlobalVariables.Instance.ScoreDisabledReason != ScoreDisableReason.None || GlobalVariables.Instance.IsPracticeMode) return;
        // At least one local active player is needed to keep a score.
        if (!Array.Exists(Players, player => player != null && player.Input.IsActive && !player.Input.IsRemote)) return; // a spectator keeps no score
        int score = 0;
        foreach (BasePlayer player in Players)
            if (player != null && player.Input.IsActive) score += player.TotalScore;
        GlobalVariables.Instance.CurrentSong.scores.Keep(GlobalVariables.Instance.GetScoreKey(), score);
    }

    /// <summary>Plays the loaded stems at their volumes and readies each player's whammy pitch effect.</summary>
    public void StartSong()
    {
        BassAudioManager audio = BassAudioManager.Instance;
        audio.ResumeStems();
        foreach (BasePlayer player in Players)
            if (player != null && player.Input.IsActive) audio.AddPitchFx(player.Input.Profile.ChartInstrument);
        Video.GetComponent<UnityEngine.Video.VideoPlayer>().playbackSpeed = GameOptions.SongSpeed.GetFloatPercent;
        Video.PlayOrDelay();
        Debug.Log("Song started: " + GlobalVariables.Instance.CurrentSong.Name_StrippedTags + " at " + Time.time.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture) + " s");
    }

    public void StopSong(bool restarting)
    {
        SongEnded = true;
        BassAudioManager.Instance.ResetSong();
        if (restarting)
            GlobalVariables.Instance.ResetSession(true);
    }

    public void FailSong()
    {
        StopSong(false);
        VersusScoring.BuildPlayerStats(Chart, Players);
        Results.Show(this, true);
    }

    public void Restart()
    {
        StopSong(true);
        FadeBehaviour.Instance.LoadScene("Gameplay", 0f);
    }

    /// <summary>Closes the pause menu and plays the song on from where it was held.</summary>
    public void Unpause(Action onResumed)
    {
        IsPaused = false;
        Time.timeScale = 1f;
        PauseMenu.gameObject.SetActive(false);
        BassAudioManager.Instance.ResumeStems();
        Video.ResumePlayback(false);
        onResumed?.Invoke();
    }

    /// <summary>The pause (a player's Start): holds the song and opens the pause menu; from the fourth pause on the score is not saved.</summary>
    public void Pause(PlayerControl player)
    {
        if (SongEnded) return;
        IsPaused = true;
        // From the fourth pause on. An earlier reason for disabling the score is not overwritten.
        if (++PauseCount > 3 && GlobalVariables.Instance.ScoreDisabledReason == ScoreDisableReason.None)
            GlobalVariables.Instance.ScoreDisabledReason = ScoreDisableReason.Pause;
        // A time scale of zero halts everything driven by deltaTime, including the renderer's
        // scroll.
        Time.timeScale = 0f;
        // The position is saved before the stems stop, so that resuming continues from it.
        BassAudioManager.Instance.SavePausePosition();
        BassAudioManager.Instance.PauseStems();
        Video.PauseVideo();
        PauseMenu.gameObject.SetActive(true);
    }

    /// <summary>Practice: the full track is kept as the source of the practised part, and the practice panel shows the song speed.</summary>
    void StartPractice()
    {
        GlobalVariables.Instance.LoadedSong = GlobalVariables.Instance.CurrentSong;
        // Charted holds a new Note made from each note, index for index with Notes, and
        // ResetHitState relies on that pairing.
        NoteTrack.SourceTrack = new NoteTrack { Notes = PracticePlayer.Notes, Charted = PracticePlayer.Notes.ConvertAll(note => new Note(note)) };
        PracticeUI.ResetHitCounts();
        PracticeUI.SetSpeed(GameOptions.SongSpeed.CurrentValue);
        ResetPracticeState();
    }

    /// <summary>Practice: the notes from A (the practice start) to B (the practice end, else the song end) are played afresh;
    /// the practice panel counts them, with the chart's sections there when no A/B position is set.</summary>
    public void ResetPracticeState()
    {
        // A PracticeEndTick of 0 means no end is set, so the song end is used.
        if (PracticeEndTick == 0) PracticeEndTick = Chart.TimeToTick(EndTime, true);
        NoteTrack.ResetHitState();
        // The range includes the start tick and excludes the end tick.
        NoteTrack.Notes = NoteTrack.SourceTrack.Notes.FindAll(note => note.Tick >= PracticeStartTick && note.Tick < PracticeEndTick);
        PracticePlayer.Notes = NoteTrack.Notes;
        foreach (BasePlayer player in Players)
            player?.ResetState();
        // Slave notes are not counted as notes.
        int noteCount = NoteTrack.Notes.FindAll(note => !note.IsSlave).Count;
        float length = Chart.TimeBetween(PracticeStartTick, PracticeEndTick);
        // With an A or B position set, only totals are shown. Otherwise the sections in range are
        // listed.
        if (APositionTick > 0 || BPositionTick > 0)
        {
            PracticeUI.LoadSongTotals(noteCount, length);
            PracticeUI.ResetDisplay();
        }
        else
            PracticeUI.LoadSongSections(Chart.Sections.FindAll(section => section.Tick >= PracticeStartTick && section.Tick < PracticeEndTick), noteCount, length);
    }

    /// <summary>Practice: the song plays on from the practice start.</summary>
    public void SeekToPracticeStart()
    {
        // The clock is set before the audio and video seek so they agree, and Unpause then plays
        // from there.
        SongTime = Chart.TickToTime(PracticeStartTick);
        BassAudioManager.Instance.SeekTo(SongTime);
        Video.SeekRelativeMs(SongTime);
        Unpause(null);
    }
}

/// <summary>The notes being played in practice, and the full track they were cut from.</summary>
public class NoteTrack
{
    public List<Note> Notes = new List<Note>();
    public NoteTrack SourceTrack;
    /// <summary>The notes as the chart made them: a held sustain's play moves its tick, time and length.</summary>
    public List<Note> Charted;

    public void ResetHitState()
    {
        // SourceTrack.Notes and Charted must have the same length and order.
        for (int i = 0; i < SourceTrack.Notes.Count; i++)
        {
            Note note = SourceTrack.Notes[i], charted = SourceTrack.Charted[i];
            note.Tick = charted.Tick;
            note.Time = charted.Time;
            note.TickLength = charted.TickLength;
            note.WasHit = note.WasMissed = note.IsHeld = note.IsReleased = note.IsSustainComplete = false;
            // The hold time is restored to the note's full charted length.
            note.HoldTime = note.Length;
        }
    }
}

/// <summary>The team score of versus mode.</summary>
public class ScoreManager_Versus : MonoBehaviour
{
    public void RemovePlayer(int playerIndex)
    {
    }
}
