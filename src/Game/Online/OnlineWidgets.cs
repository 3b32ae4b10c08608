using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>The lobby chat: system messages (localised keys) and players' lines.</summary>
public static class CHNetChatBox
{
    /// <summary>
    /// Never trimmed here, and OnlineMenu shows only the last chatLines of them.
    /// </summary>
    public static readonly List<string> Lines = new List<string>();

    public static void AddMessage(string text, string color, bool localize)
    {
        // color is a hex code without the '#', and the tags are TextMeshPro rich text; the log
        // gets the text without them.
        string line = "<color=#" + color + ">" + (localize ? Localization.Strings.Get(text) : text) + "</color>";
        Lines.Add(line);
        Debug.Log("Chat: " + (localize ? Localization.Strings.Get(text) : text));
    }

    public static void AddPlayerMessage(int playerIndex, string text)
    {
        // A spectator's line comes from no slot.
        string name = playerIndex < 0 ? Localization.Strings.Get("spectator") : GlobalVariables.Instance.Players[playerIndex].Profile.playerName.CurrentValueNoTags;
        Lines.Add(name + ": " + text);
        Debug.Log("Chat: " + name + ": " + text);
    }

    public static void Clear()
    {
        Lines.Clear();
    }
}

/// <summary>A player's name plate in the online lobby.</summary>
public class PlayerProfileMenu : MonoBehaviour
{
    public int PlayerIndex;
    public TextMeshProUGUI nameText;

    /// <summary>The local player's plate shows its profile's name (a spectator has none).</summary>
    public static void SetLocalPlayer(int playerIndex)
    {
        if (playerIndex >= 0 && GlobalVariables.Instance.Players[playerIndex].IsActive)
            SetProfileName(playerIndex, GlobalVariables.Instance.Players[playerIndex].Profile.playerName.CurrentValueNoTags);
    }

    public static void SetProfileName(int playerIndex, string name)
    {
        // Every plate with this index gets the name, so duplicate plates stay in step.
        foreach (PlayerProfileMenu menu in FindObjectsOfType<PlayerProfileMenu>())
            if (menu.PlayerIndex == playerIndex)
                menu.nameText.text = name;
    }
}

/// <summary>The online menu screen: it connects with the settings' address, port, password and spectate flag, and
/// shows the chat, the game mode and the latency; the host picks the game mode (left, right) and goes on to player
/// selection (confirm), then song selection, which shows the song select and the setlist.</summary>
public class OnlineMenu : MonoBehaviour
{
    public TextMeshProUGUI latencyText;
    public TextMeshProUGUI gameModeText;
    public TextMeshProUGUI chatText;
    public GameObject[] songSelection = new GameObject[0];
    public int chatLines = 8;

    void OnEnable()
    {
        UpdateGameModeDisplay();
        OnlineLobbyMenu lobby = CHNetManager.Instance.Lobby;
        if (lobby != null)
        {
            // Back from a song: the players' name plates, and the host brings the lobby back to this screen.
            foreach (PlayerControl player in GlobalVariables.Instance.Players)
                if (player.IsActive)
                    PlayerProfileMenu.SetProfileName(player.PlayerIndex, player.Profile.playerName.CurrentValueNoTags);
            if (lobby.IsHost && !(lobby.GetCurrentBehaviour() is OnlineMenuScreen))
                lobby.ReturnToLobby();
            return;
        }
        var settings = new ConnectionSettings(GameOptions.ServerAddress, GameOptions.ServerPort, GameOptions.ServerPassword, GameOptions.Spectate);
        if (!CHNetManager.Instance.Connect(settings))
        {
            CHNetChatBox.AddMessage("connectionfailed", "FF0000", true);
            Back();
        }
        else // the first joined slot's plate, which the lobby's slot swap moves along
            PlayerProfileMenu.SetLocalPlayer(CHNetManager.Instance.Lobby.LocalPeerIndex);
    }

    void Update()
    {
        // Shows the last chatLines lines: with 20 lines and 8 shown, 12 are skipped, and Max keeps
        // the skip at 0 when there are fewer.
        chatText.text = string.Join("\n", CHNetChatBox.Lines.Skip(Math.Max(0, CHNetChatBox.Lines.Count - chatLines)));
        OnlineLobbyMenu lobby = CHNetManager.Instance.Lobby;
        if (lobby == null || !lobby.IsConnected) return;
        latencyText.text = Localization.Strings.Get("latency") + " " + lobby.Ping + " ms";
        NetworkBehaviour screen = lobby.GetCurrentBehaviour();
        // Panels are set only when their state differs, so SetActive is not called every frame.
        foreach (GameObject panel in songSelection)
            if (panel.activeSelf != screen is SongSelectionScreen)
                panel.SetActive(screen is SongSelectionScreen);
        // Only the host, and only on the online menu screen, picks the mode or moves on.
        if (!(screen is OnlineMenuScreen) || !lobby.IsHost) return;
        // Confirm moves on, while left or right toggles between Versus and Standard, with any
        // other mode becoming Versus.
        if (MenuInput.Pressed(KeyCode.Return, ActionIndex.Confirm))
        {
            // The lobby's game settings go to every game first; the host's song speed is the lobby's.
            GlobalVariables.Instance.Settings.SongSpeed = GameOptions.SongSpeed.CurrentValue;
            lobby.SendGameSettings(GlobalVariables.Instance.Settings);
            lobby.SetPlayerStatus(GameStateType.PlayerSelection);
        }
        else if (MenuInput.Pressed(KeyCode.LeftArrow, ActionIndex.Left) || MenuInput.Pressed(KeyCode.RightArrow, ActionIndex.Right))
            lobby.SetGameMode(GlobalVariables.Instance.CurrentGameMode == StrikeCore.GameMode.Versus ? StrikeCore.GameMode.Standard : StrikeCore.GameMode.Versus);
    }

    public void UpdateGameModeDisplay()
    {
        gameModeText.text = Localization.Strings.Get(GlobalVariables.Instance.CurrentGameMode.ToString());
    }

    public void OnEnter()
    {
        gameObject.SetActive(true);
        UpdateGameModeDisplay();
    }

    public void Back()
    {
        OnlineLobbyMenu.Instance.ReturnToMainMenu();
    }
}

/// <summary>The online setlist screen.</summary>
public class SetlistMenu : MonoBehaviour
{
    public TextMeshProUGUI ListText;
    public readonly List<string> Entries = new List<string>();

    public void AddSong(SongEntry song, ushort songSpeed, string requester)
    {
        SongLibrary.Setlist.Add(song);
        // An entry reads like "Song (150%) - name", and Entries and SongLibrary.Setlist grow
        // together.
        Entries.Add(song.Name_StrippedTags + " (" + songSpeed + "%) - " + requester);
        ListText.text = string.Join("\n", Entries);
    }

    public void StartSetlist(bool local)
    {
        GlobalVariables.Instance.SetlistIndex = 0;
        // The setlist must hold at least one song, or indexing 0 throws.
        GlobalVariables.Instance.CurrentSong = SongLibrary.Setlist[0];
        BassAudioManager.Instance.CurrentSong = SongLibrary.Setlist[0];
        GlobalVariables.Instance.SetMenuState(false);
        FadeBehaviour.Instance.LoadScene("Gameplay", 0f);
    }

    public void ResetReadyState()
    {
    }
}

/// <summary>The online player selection screen.</summary>
public class PlayerSelectionCanvas : MonoBehaviour
{
    public void HandleButtonU()
    {
        OnlineLobbyMenu.Instance.SetReadyState(1);
    }

    public void GoBack()
    {
        OnlineLobbyMenu.Instance.SetReadyState(0);
    }
}

/// <summary>One player's panel on the selection screen: name, ping and status, shown while the lobby is in player selection.</summary>
public class PlayerSelectionMenu : MonoBehaviour
{
    public int PlayerIndex;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI PingText;
    public TextMeshProUGUI StatusText;

    void Update()
    {
        // PlayerIndex must be a valid slot of Players.
        PlayerControl player = GlobalVariables.Instance.Players[PlayerIndex];
        NameText.text = player.IsActive ? player.Profile.playerName.CurrentValueNoTags : "";
        // Hidden, not cleared, outside player selection, and a null lobby hides them too.
        NameText.enabled = PingText.enabled = StatusText.enabled = CHNetManager.Instance.Lobby?.GetCurrentBehaviour() is PlayerSelectionScreen;
    }

    public void UpdatePing(int ping)
    {
        PingText.text = ping + " ms";
    }

    public void SetReady()
    {
        StatusText.text = Localization.Strings.Get("Ready");
    }
}

/// <summary>One player's results panel.</summary>
public class PlayerStatsBox : MonoBehaviour
{
    public int PlayerIndex;
    public TextMeshProUGUI PingText;
    public TextMeshProUGUI StatusText;

    public void UpdatePing(int ping)
    {
        PingText.text = ping + " ms";
    }

    public void SetStatusText(string status)
    {
        StatusText.text = Localization.Strings.Get(status);
    }
}

/// <summary>The results screen at the end of a song.</summary>
public class EndOfSong : MonoBehaviour
{
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI StatsText;
    int shownFrame = -1;
    GameManager game;
    bool failed, allResults;

    /// <summary>Shows each player's score, notes hit of the total, best streak and stars; in versus, the team's score and stars and the winner.</summary>
    public void Show(GameManager game, bool failed)
    {
        this.game = game;
        this.failed = failed;
        TitleText.text = failed ? Localization.Strings.Get("Song Failed") : GlobalVariables.Instance.CurrentSong.Name_StrippedTags;
        WriteStats();
        // Remembered so the Confirm press that opened the results is not taken again in the same
        // frame.
        shownFrame = Time.frameCount;
        gameObject.SetActive(true);
    }

    /// <summary>Online, once the lobby has every player's results: the remote players' own results, and the team's again
    /// (when the song still plays here, at its end).</summary>
    public void ShowAllResults()
    {
        // Set before the null check, so a later Show already writes everyone's results.
        allResults = true;
        if (game == null) return;
        VersusScoring.ComputeTeamTotals();
        WriteStats();
    }

    void WriteStats()
    {
        var lines = new List<string>();
        var winners = new List<string>();
        // Online, the team and the winner wait for the other players' results.
        bool versus = !failed && GlobalVariables.Instance.CurrentGameMode == StrikeCore.GameMode.Versus && (allResults || !CHNetManager.Instance.IsOnline);
        for (int p = 0; p < game.Players.Length; p++)
        {
            BasePlayer player = game.Players[p];
            // Empty or inactive slots are left out.
            if (player == null || !player.Input.IsActive) continue;
            string name = player.Input.Profile.playerName.CurrentValueNoTags;
            // Winners are collected before the remote skip, and with versus true no remote player
            // is skipped, since online versus needs allResults.
            if (versus && VersusScoring.Players[p].versusWinner)
                winners.Add(name);
            const string line = "{0}: score {1}, notes {2}/{3}, best streak {4}, stars {5}";
            if (player.Input.IsRemote && !allResults) continue; // a remote player's stats come with the lobby's results
            PlayerStats stats = VersusScoring.Players[p];
            // Stars come from the player's score against CalculateBaseScore, while the score shown
            // is TotalScore.
            lines.Add(string.Format(line, name, stats.TotalScore, stats.notesHit, stats.totalNotes, stats.combo, VersusScoring.ComputeStarLevel(stats.score, player.CalculateBaseScore())));
        }
        if (versus)
        {
            lines.Add(string.Format("Team: score {0}, stars {1}", VersusScoring.TeamScore, VersusScoring.TeamStars));
            lines.Add("Winner: " + string.Join(" and ", winners));
        }
        StatsText.text = string.Join("\n", lines);
    }

    /// <summary>Confirm plays the setlist's next song, else goes back to song select.</summary>
    void Update()
    {
        if (Time.frameCount == shownFrame || !MenuInput.Pressed(KeyCode.Return, ActionIndex.Confirm)) return;
        GlobalVariables globals = GlobalVariables.Instance;
        // SetlistIndex advances even on the last song, and the setlist then ends.
        if (globals.IsSetlistActive && ++globals.SetlistIndex < SongLibrary.Setlist.Count)
        {
            globals.CurrentSong = SongLibrary.Setlist[globals.SetlistIndex];
            // The next song starts through Restart, not through the menu.
            game.Restart();
            return;
        }
        globals.IsSetlistActive = false;
        // Back to the main menu scene with song select opened and the session reset.
        GlobalVariables.Instance.OpenSongSelect = true;
        GlobalVariables.Instance.ResetSession(true);
        BassAudioManager.Instance.ResetSong();
        ReturnToMenu();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void ReturnToMenu()
    {
        Hide();
        GlobalVariables.Instance.SetMenuState(true);
        FadeBehaviour.Instance.LoadScene("Main Menu", 0f);
    }
}
