/*
 * Client-side online lobby: it opens a network client, sends a connect payload, and turns incoming
 * server opcodes into changes to the shared GlobalVariables player slots, counts and lobby UI.
 * TryOpenLobby starts the client, creates the song sync Session, then calls ConnectToServer and
 * base.Initialize. Each handler reads its message from the shared reader into a reused message
 * field before acting on it. Outgoing methods fill the same reused message objects and send them,
 * reliable ordered except for chat. Failed connections and leaving both end in ReturnToMainMenu,
 * which undoes the online player state and loads the main menu.
 */
using LiteNetLib;
using System.Net;
using StrikeCore;
using UnityEngine;

public class OnlineLobbyMenu : NetworkMenuBase
{
    /// <summary>
    /// Set by the constructor, so it points at the most recently constructed lobby.
    /// </summary>
    public static OnlineLobbyMenu Instance;

    /// <summary>
    /// Supplies the address, port, optional endpoint, password and spectator flag read by
    /// ConnectToServer, IsSpectator and GetSpectatorFlag.
    /// </summary>
    private ConnectionSettings connectionSettings;

    public override void HandleMessage(PendingMessage message)
    {
        message.Process();
    }

    public override void OnChatReceived(string text, string color)
    {
        CHNetChatBox.AddMessage(text, color, true);
    }

    protected override void OnEnter()
    {
        base.OnEnter();
        // A status update whose state has no registered behaviour, and that StateHandled has not
        // covered, drops the client out of the online session.
        if (!HasBehaviour(statusMessage.State) && !StateHandled)
        {
            ReturnToMainMenu();
        }
    }

    private void OnGameModeReceived()
    {
        // The game mode from the message is stored globally before the online menu's display is
        // refreshed.
        base.GetReader().Read<GameModeMessage>(gameModeMessage);
        GlobalVariables.Instance.CurrentGameMode = gameModeMessage.GameMode;
        GameObject.Find("OnlineMenu").GetComponent<OnlineMenu>().UpdateGameModeDisplay();
    }

    public override void OnPeerConnected(IPEndPoint endPoint, ConnectRequest request, ConnectResponse response)
    {
    }

    /// <summary>
    /// Reset to 0 in TryOpenLobby and afterwards written only by OnConnectedCountReceived.
    /// </summary>
    public int ConnectedCount { get; private set; }

    public void SendPlayerProfile(NetPlayerProfile profile)
    {
        // SetProfile targets the sender's own profile, while BroadcastPlayerProfile uses
        // SetBroadcastProfile on the same reused message.
        profileMessage.SetProfile(profile);
        SendNetMessage(profileMessage, DeliveryMode.ReliableOrdered, 0);
    }

    private void OnGameStateReceived()
    {
        base.GetReader().Read<GameStateMessage>(gameStateMessage);
        // Spectators skip the index check. For players, an out-of-range index aborts before any
        // index, host or mode is changed.
        if (!IsSpectator && !IsValidPlayerIndex(gameStateMessage.PlayerIndex))
        {
            UnityEngine.Debug.LogError("Game state contains an invalid player index");
            return;
        }

        // The old index is captured before it is overwritten so that the slot swap below can move
        // the local PlayerControl.
        int previousIndex = LocalPeerIndex;
        LocalPeerIndex = gameStateMessage.PlayerIndex;
        HostIndex = gameStateMessage.HostIndex;
        GlobalVariables.Instance.CurrentGameMode = gameStateMessage.GameMode;
        CHNetChatBox.Clear();
        CHNetManager.Instance.ApplyGameState(gameStateMessage);
        // A tick rate of 0 is skipped to avoid dividing by zero. The integer division gives 20 ms
        // for 50 ticks and 16 ms for 60 ticks.
        if (gameStateMessage.TickRate > 0)
        {
            NetClient.UpdateTime = 1000 / gameStateMessage.TickRate;
        }
        Session.SendSongInfo();
        // For example, with a local index of 0 and an assigned index of 2, Players[2] receives the
        // local player, Players[0] receives the old occupant of slot 2, and the local player's
        // PlayerIndex becomes 2.
        if (previousIndex != LocalPeerIndex && !IsSpectator)
        {
            PlayerControl swappedPlayer = GlobalVariables.Instance.Players[LocalPeerIndex];
            GlobalVariables.Instance.Players[LocalPeerIndex] = GlobalVariables.Instance.Players[previousIndex];
            GlobalVariables.Instance.Players[previousIndex] = swappedPlayer;
            GlobalVariables.Instance.Players[LocalPeerIndex].PlayerIndex = LocalPeerIndex;
            PlayerProfileMenu previousMenu = null;
            PlayerProfileMenu localMenu = null;
            // The panel at the old index is kept as it is. Every other panel has its name cleared
            // to white, and the panel at the new index is also remembered.
            foreach (PlayerProfileMenu playerProfileMenu in UnityEngine.Object.FindObjectsOfType<PlayerProfileMenu>())
            {
                if (playerProfileMenu.PlayerIndex == previousIndex)
                {
                    previousMenu = playerProfileMenu;
                }
                else
                {
                    if (playerProfileMenu.PlayerIndex == LocalPeerIndex)
                    {
                        localMenu = playerProfileMenu;
                    }

                    playerProfileMenu.nameText.text = "";
                    playerProfileMenu.nameText.color = Color.white;
                }
            }

            // Both panels must have been found. Their screen positions and PlayerIndex values are
            // exchanged, so the local panel now stands at the new slot.
            Vector2 anchoredPosition = previousMenu.GetComponent<RectTransform>().anchoredPosition;
            previousMenu.GetComponent<RectTransform>().anchoredPosition = localMenu.GetComponent<RectTransform>().anchoredPosition;
            localMenu.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
            previousMenu.PlayerIndex = LocalPeerIndex;
            localMenu.PlayerIndex = previousIndex;
        }
        else
        {
            // When the index did not change, or for a spectator, only the local marker is set,
            // with -1 meaning no local slot.
            PlayerProfileMenu.SetLocalPlayer(IsSpectator ? (-1) : LocalPeerIndex);
        }
    }

    public void ReturnToMainMenu()
    {
        // Loops over a fixed four slots. Each active slot with a remote profile decrements
        // ActivePlayerCount once and is emptied.
        for (int i = 0; i < 4; i++)
        {
            if (GlobalVariables.Instance.Players[i].IsActive && GlobalVariables.Instance.Players[i].Profile.isRemotePlayer)
            {
                GlobalVariables.Instance.ActivePlayerCount--;
                GlobalVariables.Instance.Players[i].Profile = null;
            }
        }

        if (IsSpectator)
        {
            // Puts the local player that ConnectToServer stashed as SpectatorPlayer back into slot
            // 0.
            GlobalVariables.Instance.Players[0] = GlobalVariables.Instance.SpectatorPlayer;
            GlobalVariables.Instance.SpectatorPlayer = null;
        }

        // Clears the online flags and re-enables local input and song selection before the network
        // manager shuts down and the main menu loads with a 1-second fade.
        GlobalVariables.Instance.IsOnlineSession = false;
        GlobalVariables.Instance.IsNetworkGame = false;
        GlobalVariables.Instance.AllowLocalInput = true;
        SongLibrary.ResetSelection();
        SongLibrary.SetAllowed(true);
        BassAudioManager.Instance.ResetSong();
        CHNetManager.Instance.Shutdown();
        GlobalVariables.Instance.SetLocalMode(true);
        CHNetChatBox.AddMessage("netwelcome", "8EDC4F", true);
        SongLibrary.RefreshSongList();
        FadeBehaviour.Instance.LoadScene("Main Menu", 1f);
    }

    private void OnPeerDisconnected()
    {
        base.GetReader().Read<PeerDisconnectMessage>(peerDisconnectMessage);
        // Out-of-range indices are ignored without logging.
        if (!IsValidPlayerIndex(peerDisconnectMessage.PlayerIndex))
        {
            return;
        }

        // The name is read before the profile is cleared, because the chat line needs it.
        string playerName = GlobalVariables.Instance.Players[peerDisconnectMessage.PlayerIndex].Profile.playerName.CurrentValueNoTags;
        CHNetChatBox.AddMessage(Localization.Strings.Get("peerdisconnect") + " " + playerName, "8EDC4F", false);
        GlobalVariables.Instance.ActivePlayerCount--;
        GlobalVariables.Instance.Players[peerDisconnectMessage.PlayerIndex].Profile = null;
        // The current behaviour is told after the slot is emptied, and then the song scan restarts
        // for the reduced player set.
        base.GetCurrentBehaviour().OnPlayerQuit(peerDisconnectMessage.PlayerIndex);
        Session.ResetScan();
    }

    private void OnConnectedCountReceived()
    {
        base.GetReader().Read<ConnectedCountMessage>(connectedCountMessage);
        // Stores the server's count as given; TryOpenLobby resets it to 0 at the start.
        ConnectedCount = connectedCountMessage.ConnectedCount;
    }

    public void BroadcastPlayerProfile(NetPlayerProfile profile)
    {
        profileMessage.SetBroadcastProfile(profile);
        SendNetMessage(profileMessage, DeliveryMode.ReliableOrdered, 0);
    }

    public int LocalPeerIndex { get; private set; }

    private void OnChatMessageReceived()
    {
        base.GetReader().Read<PlayerTextMessage>(textMessage);
        // Chat is shown with the sender's index, so the chat box resolves the sender itself.
        CHNetChatBox.AddPlayerMessage(textMessage.PlayerIndex, textMessage.Text);
    }

    /// <summary>
    /// Only the first panel whose index matches is updated: the name is shown in green and a join
    /// notice is posted.
    /// </summary>
    protected void ShowPeerJoined(PlayerControl player)
    {
        foreach (PlayerProfileMenu playerProfileMenu in UnityEngine.Object.FindObjectsOfType<PlayerProfileMenu>())
        {
            if (playerProfileMenu.PlayerIndex == player.PlayerIndex)
            {
                playerProfileMenu.nameText.text = player.Profile.playerName.CurrentValueNoTags;
                playerProfileMenu.nameText.color = Color.green;
                CHNetChatBox.AddMessage(Localization.Strings.Get("peerjoined") + " " + playerProfileMenu.nameText.text, "8EDC4F", false);
                break;
            }
        }
    }

    private void OnGameSettingsReceived()
    {
        base.GetReader().Read<GameSettingsMessage>(gameSettingsMessage);
        GlobalVariables.Instance.Settings.Apply(gameSettingsMessage);
    }

    public void SetReadyState(byte readyState)
    {
        // Only ReadyState is changed; other PlayerStatus fields keep whatever values they last
        // held.
        playerStatus.ReadyState = readyState;
        SendNetMessage(playerStatus, DeliveryMode.ReliableOrdered, 0);
    }

    /// <summary>
    /// Registers a behaviour for each of five lobby states, from the online menu through to
    /// results.
    /// </summary>
    protected override void RegisterMessageTypes()
    {
        Behaviours.Add(GameStateType.OnlineMenu, new OnlineMenuScreen());
        Behaviours.Add(GameStateType.SongSelection, new SongSelectionScreen());
        Behaviours.Add(GameStateType.PlayerSelection, new PlayerSelectionScreen());
        Behaviours.Add(GameStateType.Gameplay, new GameplayPlayerSync());
        Behaviours.Add(GameStateType.Results, new ResultsScreen());
    }

    private void OnPlayerListReceived()
    {
        GameObject canvas = GameObject.Find("Main Canvas");
        // The message is read before the canvas check, so it is consumed even when no menu is
        // shown.
        base.GetReader().Read<PlayerListMessage>(playerListMessage);
        if (canvas)
        {
            Transform onlineMenu = canvas.transform.Find("OnlineMenu");
            if (!onlineMenu)
            {
                return;
            }

            // The list is built from the active global slots, not from the message, one name per
            // line, and written into latencyText.
            string text = "";
            for (int i = 0; i < 4; i++)
            {
                if (GlobalVariables.Instance.Players[i].IsActive)
                {
                    text = text + GlobalVariables.Instance.Players[i].Profile.playerName.CurrentValueNoTags + "\n";
                }
            }

            onlineMenu.GetComponent<OnlineMenu>().latencyText.text = text;
        }
    }

    public void SendGameSettings(LobbySettings settings)
    {
        // Song speed and difficulty are narrowed to ushort and byte, so the settings' values must
        // fit those ranges.
        gameSettingsMessage.SongSpeed = (ushort)settings.SongSpeed;
        gameSettingsMessage.NoteSpeed = settings.NoteSpeed;
        gameSettingsMessage.Modifiers = settings.ActiveModifiers;
        gameSettingsMessage.Difficulty = (byte)settings.Difficulty;
        gameSettingsMessage.NoFail = settings.NoFail;
        gameSettingsMessage.DrumFills = settings.DrumFills;
        gameSettingsMessage.StarPowerEnabled = settings.StarPowerEnabled;
        SendNetMessage(gameSettingsMessage, DeliveryMode.ReliableOrdered, 0);
    }

    /// <summary>
    /// Returns the slot identifiers from the last player list read.
    /// </summary>
    public short[] SlotIdentifiers => playerListMessage.SlotIdentifiers;

    public void SendRequestPlayers()
    {
        SendNetMessage(new RequestPlayersMessage(), DeliveryMode.ReliableOrdered, 0);
    }

    public void SendLeaveRequest()
    {
        SendNetMessage(new LeaveRequestMessage(), DeliveryMode.ReliableOrdered, 0);
    }

    /// <summary>
    /// Reused for every ready-state send.
    /// </summary>
    private PlayerStatus playerStatus = new PlayerStatus();

    /// <summary>
    /// Sets the static Instance, so any later construction replaces it.
    /// </summary>
    public OnlineLobbyMenu(ConnectionSettings settings)
    {
        Instance = this;
        connectionSettings = settings;
    }

    public int HostIndex { get; private set; }

    public void SetPlayerName(string text)
    {
        textMessage.Text = text;
        SendNetMessage(textMessage, DeliveryMode.ReliableOrdered, 0);
    }

    public SongSyncManager Session { get; private set; }

    private void OnClientCommandReceived()
    {
        // Fills the shared packet that SendStartRequest later sends as it stands.
        base.GetReader().Read<ClientCommandPacket>(clientCommandPacket);
        base.GetCurrentBehaviour().OnPlayerReady(clientCommandPacket);
    }

    private void ConnectToServer()
    {
        // The first active slot becomes LocalPeerIndex. If no slot is active, the previous value
        // is kept.
        for (int i = 0; i < GlobalVariables.Instance.Players.Count; i++)
        {
            if (GlobalVariables.Instance.Players[i].IsActive)
            {
                LocalPeerIndex = i;
                break;
            }
        }

        // The connect payload is written in a fixed order: version, password, spectator flag, then
        // either a name string or a length-prefixed profile. The receiving side must read it in
        // that same order.
        base.GetWriter().Reset();
        base.GetWriter().Put(CHNetManager.Instance.Version);
        base.GetWriter().Put(connectionSettings.GetPassword());
        CHNetChatBox.Clear();
        if (IsSpectator)
        {
            // A spectator's own PlayerControl is moved out to SpectatorPlayer, and its slot holds
            // an empty PlayerControl until ReturnToMainMenu restores it.
            GlobalVariables.Instance.SpectatorPlayer = GlobalVariables.Instance.Players[LocalPeerIndex];
            GlobalVariables.Instance.Players[LocalPeerIndex] = new PlayerControl();
            CHNetChatBox.AddMessage("joinasspectator", "8EDC4F", true);
            base.GetWriter().Put(true);
            base.GetWriter().Put(GlobalVariables.Instance.SpectatorPlayer.Profile.playerName.CurrentValueNoTags);
        }
        else
        {
            base.GetWriter().Put(false);
            profileMessage.SetProfile(GlobalVariables.Instance.Players[LocalPeerIndex].Profile);
            base.GetWriter().PutBytesWithLength(profileMessage.Data);
            CHNetChatBox.AddMessage("joinasplayer", "8EDC4F", true);
        }

        if (connectionSettings.GetAddress() == IPAddress.Any.ToString())
        {
            connectionSettings.SetAddress("127.0.0.1");
        }

        // An explicit endpoint takes priority over the address and port pair.
        if (connectionSettings.EndPoint != null)
        {
            NetClient.Connect(connectionSettings.EndPoint, base.GetWriter());
        }
        else
        {
            NetClient.Connect(connectionSettings.GetAddress(), connectionSettings.GetPort(), base.GetWriter());
        }

        // Settings are marked clean once a connection attempt has been issued.
        GlobalVariables.Instance.Settings.IsDirty = false;
    }

    public void SetGameMode(GameMode gameMode)
    {
        gameModeMessage.GameMode = gameMode;
        SendNetMessage(gameModeMessage, DeliveryMode.ReliableOrdered, 0);
    }

    public void SendStartRequest()
    {
        // Sends clientCommandPacket with whatever fields it currently holds, including any left by
        // OnClientCommandReceived.
        SendNetMessage(clientCommandPacket, DeliveryMode.ReliableOrdered, 0);
    }

    public void SendChatMessage(string text)
    {
        textMessage.Text = text;
        // Chat uses unordered delivery, so chat lines may arrive out of order relative to each
        // other.
        SendNetMessage(textMessage, DeliveryMode.ReliableUnordered, 0);
    }

    public override void OnSystemMessage(string text)
    {
        CHNetChatBox.AddMessage(text, "8EDC4F", true);
    }

    /// <summary>
    /// IsSpectator and GetSpectatorFlag both read the same setting.
    /// </summary>
    public bool IsSpectator => connectionSettings.IsSpectating();

    public bool TryOpenLobby()
    {
        // If the client fails to start, false is returned before any lobby state is touched.
        if (!NetClient.Start())
        {
            return false;
        }

        ConnectedCount = 0;
        // Session must exist before base.Initialize, because RegisterNetworkHandlers binds
        // Session's methods as callbacks.
        Session = new SongSyncManager(base.GetReader());
        // Song selection stays locked until ReturnToMainMenu re-enables it.
        SongLibrary.SetAllowed(false);
        ConnectToServer();
        base.Initialize();
        return true;
    }

    public void SetPlayerStatus(GameStateType state)
    {
        // Reuses the shared status message; only State is set before sending.
        statusMessage.State = state;
        SendNetMessage(statusMessage, DeliveryMode.ReliableOrdered, 0);
    }

    private void OnHostChanged()
    {
        base.GetReader().Read<HostChangeMessage>(hostChangeMessage);
        HostIndex = hostChangeMessage.HostIndex;
        // Becoming host re-runs the current behaviour's OnEnter, so host-only setup runs for the
        // new host.
        if (IsHost)
        {
            base.GetCurrentBehaviour().OnEnter();
            CHNetChatBox.AddMessage("onbecomehost", "8EDC4F", true);
        }
    }

    public void HandleProfileUpdate()
    {
        base.GetReader().Read<ProfileMessage>(profileMessage);
        // Updates about the local peer are dropped, because the local profile is held locally.
        if (profileMessage.PlayerIndex == LocalPeerIndex)
        {
            UnityEngine.Debug.Log("Received profile update for own peer");
            return;
        }

        if (!IsValidPlayerIndex(profileMessage.PlayerIndex))
        {
            UnityEngine.Debug.LogError("Profile update contains an invalid player index");
            return;
        }

        PlayerControl player = GlobalVariables.Instance.Players[profileMessage.PlayerIndex];
        // A partial update changes the existing profile in place and does not touch counts or UI.
        if (profileMessage.IsPartialUpdate)
        {
            profileMessage.UpdateProfile(player.Profile);
            return;
        }

        // Whether the player is new is taken before the profile is replaced.
        bool isNewPlayer = !player.IsActive;
        player.Profile = GlobalVariables.Instance.ProfileManager.CreateProfile(false, true);
        profileMessage.ReadProfile(player.Profile, GameOptions.ApplyRemoteSettings);
        player.PlayerIndex = profileMessage.PlayerIndex;
        if (player.Profile == null)
        {
            UnityEngine.Debug.LogError("Profile update contains no profile!");
            UnityEngine.Debug.LogError(profileMessage.Data.Length + " profile size");
        }

        // A new player raises ActivePlayerCount, gets a green join label, and restarts the song
        // scan. A known player only has its panel name refreshed.
        if (isNewPlayer)
        {
            GlobalVariables.Instance.ActivePlayerCount++;
            ShowPeerJoined(player);
            Session.ResetScan();
            return;
        }

        PlayerProfileMenu[] menus = UnityEngine.Object.FindObjectsOfType<PlayerProfileMenu>();
        if (menus == null)
        {
            return;
        }

        for (int i = 0; i < menus.Length; i++)
        {
            if (menus[i].PlayerIndex == player.PlayerIndex)
            {
                menus[i].nameText.text = player.Profile.playerName;
                break;
            }
        }
    }

    public override void OnConnectionFailed(NetPeer peer, DisconnectInfo disconnectInfo)
    {
        string text = string.Empty;
        // Each disconnect reason maps to a localization key. Reasons with no case leave the text
        // empty, but the message is still posted and the menu still exits.
        switch (disconnectInfo.Reason)
        {
            case DisconnectReason.ConnectionFailed:
                text = "connectionfailed";
                break;
            case DisconnectReason.ConnectionRejected:
                // On a rejection, the first byte of the additional data is read as the reject
                // reason.
                switch ((RejectReason)disconnectInfo.AdditionalData.GetByte())
                {
                    case RejectReason.GenericServerIsFull:
                    case RejectReason.PlayerLimitReached:
                        text = "fullserver";
                        break;
                    case RejectReason.NoPlayersToSpectateFound:
                        text = "noplayerstospectate";
                        break;
                    case RejectReason.ServerVersionDidntMatch:
                        text = "wrongserverversion";
                        break;
                    case RejectReason.ServerNotJoinable:
                        text = "serverunjoinable";
                        break;
                    case RejectReason.PasswordNotMatched:
                        text = "wrongserverpassword";
                        break;
                }

                break;
            case DisconnectReason.HostUnreachable:
                text = "serverunreachable";
                break;
            case DisconnectReason.RemoteConnectionClose:
                text = "connectionclosed";
                break;
            case DisconnectReason.Timeout:
                text = "connectiontimeout";
                break;
        }

        CHNetChatBox.AddMessage(text, "FF0000", true);
        ReturnToMainMenu();
    }

    /// <summary>
    /// The client is host whenever its local index equals the host index last received.
    /// </summary>
    public bool IsHost => LocalPeerIndex == HostIndex;

    private bool IsValidPlayerIndex(int index)
    {
        // Bounds are checked against the current size of the player list.
        return index >= 0 && index < GlobalVariables.Instance.Players.Count;
    }

    public bool GetSpectatorFlag()
    {
        return connectionSettings.IsSpectating();
    }

    protected override void RegisterNetworkHandlers()
    {
        NetworkEvents.Register(ServerOpcode.GameState, new ActionCallback(OnGameStateReceived));
        // Status updates go straight to OnEnter, which checks that the reported state is handled.
        NetworkEvents.Register(ServerOpcode.StatusUpdate, new ActionCallback(OnEnter));
        NetworkEvents.Register(ServerOpcode.ProfileUpdate, new ActionCallback(HandleProfileUpdate));
        // Song checks and syncs go to Session, which must already be set when this method runs.
        NetworkEvents.Register(ServerOpcode.SongCheck, new ActionCallback(Session.CheckSongAvailability));
        NetworkEvents.Register(ServerOpcode.SongSync, new ActionCallback(Session.BeginSongSync));
        NetworkEvents.Register(ServerOpcode.ClientCommand, new ActionCallback(OnClientCommandReceived));
        NetworkEvents.Register(ServerOpcode.PeerDisconnected, new ActionCallback(OnPeerDisconnected));
        NetworkEvents.Register(ServerOpcode.GameMode, new ActionCallback(OnGameModeReceived));
        NetworkEvents.Register(ServerOpcode.Chat, new ActionCallback(OnChatMessageReceived));
        NetworkEvents.Register(ServerOpcode.PlayerList, new ActionCallback(OnPlayerListReceived));
        NetworkEvents.Register(ServerOpcode.ConnectedCount, new ActionCallback(OnConnectedCountReceived));
        NetworkEvents.Register(ServerOpcode.GameSettings, new ActionCallback(OnGameSettingsReceived));
        NetworkEvents.Register(ServerOpcode.HostChanged, new ActionCallback(OnHostChanged));
    }

    public override void OnConnectionSucceeded(NetPeer peer)
    {
        // The success notice is skipped while reconnecting, so a rejoin stays quiet in chat.
        if (!CHNetManager.Instance.IsReconnecting)
        {
            CHNetChatBox.AddMessage("connectsuccess", "8EDC4F", true);
        }
    }
}
