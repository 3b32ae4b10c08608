/*
 * Holds the game-wide state as one MonoBehaviour that survives scene loads. Awake keeps only the
 * first instance and creates four player slots, one per Rewired player. It then loads the settings
 * file and any saved player profiles, and reads the song list. Settings are written back only when
 * the application quits. Several queries, including PlayerCount, the modifier check and the score
 * key, look only at players whose IsActive is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StrikeCore;
using UnityEngine;

/// <summary>The single game state, kept across scenes.</summary>
public class GlobalVariables : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance's Awake. Later copies destroy themselves instead of replacing it.
    /// </summary>
    public static GlobalVariables Instance;
    public static bool startingFromMidi;
    /// <summary>
    /// Static, so MenuInput can check it for MenuInputEnabled without going through Instance.
    /// </summary>
    public static readonly ControllerManager Controllers = new ControllerManager();

    /// <summary>
    /// Awake always fills four slots. SetLocalMode may reorder them.
    /// </summary>
    public List<PlayerControl> Players = new List<PlayerControl>();
    public PlayerControl SpectatorPlayer;
    public int ActivePlayerCount;
    public readonly ProfileManager ProfileManager = new ProfileManager();

    public SongEntry CurrentSong;
    public SongEntry LoadedSong;
    public SongSettings SongSettings = new SongSettings();

    public GameMode CurrentGameMode;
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

    public bool checkedNewSongs, canShowOnlineMenu, canPatchBCM;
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
            // The return is needed: without it, a duplicate object would add four more players and
            // load settings again.
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        for (int i = 0; i < 4; i++)
            Players.Add(new PlayerControl { PlayerIndex = i, RewiredPlayer = Rewired.ReInput.players.GetPlayer(i) });
        LoadSettings();
        for (int i = 0; i < Players.Count; i++)
        {
            // Profile files are numbered from 1, so slot 0 reads player1.ini. A slot with no file
            // keeps whatever Profile it already had.
            string profile = Path.Combine(Application.persistentDataPath, "profiles", "player" + (i + 1) + ".ini");
            if (!File.Exists(profile)) continue;
            Players[i].Profile = ProfileManager.CreateProfile(true, false);
            Players[i].Profile.Load(profile);
        }
        SongLibrary.ReadSongList();
    }

    public static string SettingsPath => Path.Combine(Application.persistentDataPath, "settings.ini");

    /// <summary>Registers every setting: GameOptions' fields register as they are made.</summary>
    public static void RegisterSettings()
    {
        // Forces GameOptions' static constructor to run even if nothing has touched the type yet.
        // Its field initializers then register each setting. The runtime runs a type's static
        // constructor at most once, so calling this again does nothing.
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(GameOptions).TypeHandle);
    }

    public static void LoadSettings()
    {
        RegisterSettings();
        // Runs after registration so that the file's values have registered settings to load into.
        StrikeCore.Settings.Load(SettingsPath);
    }

    private void OnApplicationQuit()
    {
        StrikeCore.Settings.Save(SettingsPath);
    }

    public int PlayerCount => Players.Count(player => player.IsActive);

    /// <summary>
    /// Only active players are checked, and each needs a Profile, because its modifiers value is
    /// read directly.
    /// </summary>
    public bool AreModifiersActive() => Players.Any(player => player.IsActive && player.Profile.modifiers.CurrentValue != 0);

    /// <summary>The high score table's key: the mode and each active player's instrument and difficulty.</summary>
    public string GetScoreKey()
    {
        // Players are taken in list order. For each active one, "_" + instrument + "-" +
        // difficulty is appended after the mode, so two active players give the mode followed by
        // two such parts. Reordering Players, as SetLocalMode does, therefore changes the key.
        return CurrentGameMode + string.Concat(Players.Where(player => player.IsActive)
            .Select(player => "_" + player.Profile.instrument + "-" + player.Profile.Difficulty));
    }

    /// <summary>Drops the players who joined for the song (remote ones, or every one unless the profiles are kept).</summary>
    public void ResetPlayers(bool keepProfiles)
    {
        // Inactive players are never touched. When keepProfiles is true, only remote players lose
        // their profile.
        foreach (PlayerControl player in Players)
            if (player.IsActive && (!keepProfiles || player.IsRemote))
                player.Profile = null;
    }

    /// <summary>Clears what one run of a song left behind.</summary>
    public void ResetSession(bool keepSong)
    {
        SongFailed = false;
        ScoreDisabledReason = ScoreDisableReason.None;
        if (!keepSong)
            CurrentSong = null;
    }

    /// <summary>Back to the menus: the main menu opens the lobby again while the game is online.</summary>
    public void SetMenuState(bool inMenu)
    {
        // Always false when leaving the menus. When entering them, it is true only if the network
        // manager reports the game online.
        canShowOnlineMenu = inMenu && CHNetManager.Instance.IsOnline;
    }

    /// <summary>Local play: each slot back with its own controller, as the lobby's slot swap left them.</summary>
    public void SetLocalMode(bool local)
    {
        if (!local) return;
        // Sorting by Rewired id gives every slot its own controller again. The renumbering then
        // makes PlayerIndex match the position, 0 to 3.
        Players.Sort((a, b) => a.RewiredPlayer.id.CompareTo(b.RewiredPlayer.id));
        for (int i = 0; i < Players.Count; i++)
            Players[i].PlayerIndex = i;
    }
}
