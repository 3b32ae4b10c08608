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
    /// <summary>The player rig of each controller kind that the scene offers; PrefabFor chooses among them.</summary>
    public GameObject FiveFretPrefab;
    public EndOfSong Results;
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

    public GlobalVariables Globals => GlobalVariables.Instance;
    public float DeltaTime => Time.deltaTime;
    public double musicPlayTime => SongTime;
    public uint CurrentTick => Chart.TimeToTick((float)SongTime, false);

    /// <summary>The video latency, as the offset of the notes' shown time from the song time.</summary>
    public float CalibrationOffset => -GameOptions.VideoLatency.CurrentValue / 1000f;
    public double TimeInGreenNotes => SongTime + CalibrationOffset;

    public BasePlayer PracticePlayer => Players.Length == 0 ? null : Players[0];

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
            for (int i = 0; i < Chart.Sections.Count && Chart.Sections[i].Tick <= tick; i++)
                index = i;
            return index;
        }
    }

    void Awake()
    {
        Instance = this;
        ProgressTracker = new ProgressTracker(this);
    }

    /// <summary>Star power drained in this frame: a full bar lasts 32 beats.</summary>
    public float GetStarPowerDrain()
    {
        uint tick = CurrentTick;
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
                return profile.instrument < StrikeCore.Instrument.GHLGuitar ? FiveFretPrefab : null;
            default:
                return null;
        }
    }

    /// <summary>Loads the current song's chart, makes a player for each joined slot that has a rig, loads the stems and starts the song.</summary>
    void Start()
    {
        SongEntry song = Globals.CurrentSong;
        Chart = ChartData.Load(song.ChartPath);
        var players = new List<BasePlayer>();
        EndTime = 0f;
        foreach (PlayerControl control in Globals.Players)
        {
            GameObject prefab = control.IsActive ? PrefabFor(control.Profile) : null;
            if (prefab == null) continue;
            while (players.Count < Globals.Players.IndexOf(control)) players.Add(null); // indexed by slot (the lobby's, online)
            GameObject rig = Instantiate(prefab);
            rig.name = "Player " + (control.PlayerIndex + 1);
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
        if (end != null) EndTime = end.Time;
        else Chart.Sections.Add(new SectionMarker { Tick = Chart.TimeToTick(EndTime, false), Time = EndTime, Name = "_endofsong" });
        if (CHNetManager.Instance.IsOnline && Globals.Settings.IsDirty) // online, the song plays at the lobby's speed
            GameOptions.SongSpeed.CurrentValue = Globals.Settings.SongSpeed;
        BassAudioManager.Instance.LoadSong(song, !GameOptions.SongSpeed.IsPresetValue);
        songTotalTime = song.Length > 0 ? song.Length : Math.Max(BassAudioManager.Instance.TotalLength, EndTime);
        if (!CHNetManager.Instance.IsOnline) // online, the lobby's start message starts the song (GameplayPlayerSync)
            StartSong();
    }

    void Update()
    {
        foreach (BasePlayer player in Players) // a player who left the lobby has no profile: their rig goes
            if (player != null && player.gameObject.activeSelf && !player.Input.IsActive) player.gameObject.SetActive(false);
        if (Players.Length == 0 || SongEnded) return;
        SongTime = (float)BassAudioManager.Instance.GetPlaybackPosition();
        if (SongTime >= EndTime)
        {
            SongEnded = true;
            VersusScoring.BuildPlayerStats(Chart, Players);
            VersusScoring.ComputeTeamTotals();
            Results.Show(this, false);
        }
    }

    /// <summary>Plays the loaded stems at their volumes and readies each player's whammy pitch effect.</summary>
    public void StartSong()
    {
        BassAudioManager audio = BassAudioManager.Instance;
        audio.ResumeStems();
        foreach (BasePlayer player in Players)
            if (player != null) audio.StopInstrument(player.Input.Profile.Instrument);
        Debug.Log("Song started: " + Globals.CurrentSong.Name_StrippedTags + " at " + Time.time.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture) + " s");
    }

    public void StopSong(bool restarting)
    {
        SongEnded = true;
        BassAudioManager.Instance.ResetSong();
        if (restarting)
            Globals.ResetSession(true);
    }

    public void FailSong()
    {
        StopSong(false);
        Results.Show(this, true);
    }

    public void Restart()
    {
        StopSong(true);
        FadeBehaviour.Instance.LoadScene("Gameplay", 0f);
    }

    public void Unpause(Action onResumed)
    {
        throw new NotImplementedException();
    }

    public void ResetTrack(PlayerControl player)
    {
        throw new NotImplementedException();
    }

    public void ResetPracticeState()
    {
        throw new NotImplementedException();
    }

    public void SeekToPracticeStart()
    {
        throw new NotImplementedException();
    }
}

/// <summary>The notes being played in practice, and the full track they were cut from.</summary>
public class NoteTrack
{
    public List<Note> Notes = new List<Note>();
    public NoteTrack SourceTrack;

    public void ResetHitState()
    {
        foreach (Note note in SourceTrack.Notes)
        {
            note.WasHit = note.WasMissed = note.IsHeld = note.IsReleased = note.IsSustainComplete = false;
            note.HoldTime = note.SortKey;
        }
    }
}

/// <summary>The team score of versus mode.</summary>
public class ScoreManager_Versus : MonoBehaviour
{
    public readonly HashSet<int> RemovedPlayers = new HashSet<int>();

    public void RemovePlayer(int playerIndex)
    {
        RemovedPlayers.Add(playerIndex);
    }
}
