using System;
using System.Collections.Generic;
using System.Linq;
using StrikeCore;
using UnityEngine;

/// <summary>The single game state, kept across scenes.</summary>
public class GlobalVariables : MonoBehaviour
{
    public static GlobalVariables Instance;
    public static GlobalVariables instance => Instance;
    public static GlobalVariables data => Instance;
    public static GlobalVariables GameState => Instance;
    public static bool startingFromMidi;
    public static readonly ControllerManager Controllers = new ControllerManager();

    public List<PlayerControl> Players = new List<PlayerControl>();
    public List<PlayerControl> players => Players;
    public List<PlayerControl> joinedPlayers => Players;
    public List<PlayerControl> PlayerFlag => Players;
    public PlayerControl SpectatorPlayer;
    public int ActivePlayerCount;
    public readonly ProfileManager ProfileManager = new ProfileManager();

    public SongEntry CurrentSong;
    public SongEntry LoadedSong;
    public SongEntry currentSong { get => CurrentSong; set => CurrentSong = value; }
    public SongEntry chartConfig => CurrentSong;
    public SongEntry bgFolder => CurrentSong;
    public SongSettings SongSettings = new SongSettings();

    public GameMode CurrentGameMode;
    public GameMode GameMode { get => CurrentGameMode; set => CurrentGameMode = value; }
    public GameMode mode { get => CurrentGameMode; set => CurrentGameMode = value; }
    public bool isStandard, isVersus;
    public bool IsPracticeMode, ReturnFromPractice;
    public bool IsSetlistActive, IsPlayingSetlist;
    public int SetlistIndex;
    public bool SongFailed, IsPacifist, HideCountdown, Translucency;
    public ScoreDisableReason ScoreDisabledReason;
    public Modifier Modifiers;
    public int SavedSongSpeed = 100;
    public bool ReloadSong, OpenSongSelect, ReturningToMenu, skipToSongSelect, retrySong;

    public bool IsOnlineSession, IsNetworkGame, AllowLocalInput = true;
    public LobbySettings Settings = new LobbySettings();
    public LobbySettings OnlineSettings => Settings;

    public bool checkedNewSongs, canPlayNewSongs, canShowOnlineMenu, canPatchBCM;
    public bool showErrorMessage, rescanSongsError;
    public string currentBuild = "";
    public string[] buildTagStrings = new string[0];
    public string[] forcedEOLStrings = new string[0];
    public string[] randomLogText = new string[0];
    public string[] novocalUris = new string[0];
    public string[] mediaTypes = { ".mp4", ".webm", ".avi", ".mkv" };
    public bool isPackagedSong, hasStimVideo;
    public Dictionary<string, Sprite> CustomSprites;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public int PlayerCount => Players.Count(player => player.IsActive);

    public int NumberOfLocalUsers => Players.Count(player => player.LocalUser);

    public bool AreModifiersActive() => Players.Any(player => player.IsActive && player.Profile.modifiers.CurrentValue != 0);

    public string GetScoreKey()
    {
        throw new NotImplementedException();
    }

    public void ResetPlayers(bool keepProfiles)
    {
        throw new NotImplementedException();
    }

    public void ResetSession(bool keepSong)
    {
        throw new NotImplementedException();
    }

    public void SetMenuState(bool inMenu)
    {
        throw new NotImplementedException();
    }

    public void SetLocalMode(bool local)
    {
        throw new NotImplementedException();
    }
}
