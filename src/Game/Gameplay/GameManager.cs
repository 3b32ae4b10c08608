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

    public void StartSong()
    {
        throw new NotImplementedException();
    }

    public void StopSong(bool restarting)
    {
        throw new NotImplementedException();
    }

    public void FailSong()
    {
        throw new NotImplementedException();
    }

    public void Restart()
    {
        throw new NotImplementedException();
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
