using UnityEngine;

namespace CHNet.Core
{
    /// <summary>What the game and the lobby server agree on.</summary>
    public static class Protocol
    {
        public const string Version = "chnet-1";
        public const int DefaultPort = 14242;
        public const int MaxPlayers = 4;
    }
}

/// <summary>The game's side of online play: the lobby it is in, run once a frame.</summary>
public class CHNetManager : MonoBehaviour
{
    public static CHNetManager Instance;
    public bool loadedIconsLastMatch;
    public bool IsReconnecting;
    public OnlineLobbyMenu Lobby { get; private set; }

    public string Version => CHNet.Core.Protocol.Version;
    public bool IsOnline => Lobby != null && Lobby.IsConnected;
    public bool IsHost => IsOnline && Lobby.IsHost;

    void Awake()
    {
        // The last manager to wake becomes Instance, and DontDestroyOnLoad keeps it and its lobby
        // across the Gameplay and Main Menu scene loads.
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>Opens a lobby connection; false when the client could not start.</summary>
    public bool Connect(ConnectionSettings settings)
    {
        Lobby = new OnlineLobbyMenu(settings);
        // Lobby is kept even when this returns false, and IsOnline stays false until the server
        // accepts the connection.
        return Lobby.TryOpenLobby();
    }

    public void ApplyGameState(GameStateMessage state)
    {
        GlobalVariables.Instance.CurrentGameMode = state.GameMode;
    }

    public void Shutdown()
    {
        Lobby?.Stop();
        Lobby = null;
    }

    /// <summary>The buttons that the online screens take: keyboard keys, or controller actions of any player.</summary>
    static readonly (KeyCode key, int action, GameStateType button)[] Buttons =
    {
        (KeyCode.Escape, (int)ActionIndex.Cancel, GameStateType.BUTTON_B),
        (KeyCode.U, 7, GameStateType.BUTTON_U),
        (KeyCode.X, 6, GameStateType.BUTTON_X),
        (KeyCode.Y, 2, GameStateType.BUTTON_Y)
    };

    void Update()
    {
        if (Lobby == null) return;
        Lobby.Update();
        // Lobby is read again after Update, so a null here skips the rest of the frame instead of
        // throwing.
        Lobby?.Session?.UpdateSync();
        // Keyboard or controller presses go only to the current screen, and the int column is cast
        // back to ActionIndex.
        foreach (var button in Buttons)
            if (Lobby?.GetCurrentBehaviour() != null && MenuInput.Pressed(button.key, (ActionIndex)button.action))
                Lobby.GetCurrentBehaviour().HandleAction(button.button);
    }

    void OnApplicationQuit()
    {
        // Disconnecting on quit lets the server drop this peer at once rather than after the
        // 5-second timeout.
        Shutdown();
    }
}

/// <summary>The lobby's game settings, as the host sets them and the server shares them.</summary>
public class LobbySettings
{
    /// <summary>
    /// Song speed in percent, where 100 plays at normal speed.
    /// </summary>
    public int SongSpeed = 100;
    public int NoteSpeed = 7;
    public StrikeCore.Modifier ActiveModifiers;
    public ChartData.DifficultyLevel Difficulty = ChartData.DifficultyLevel.Expert;
    public bool NoFail;
    public bool DrumFills = true;
    public bool StarPowerEnabled = true;
    public bool IsDirty;
    public bool IsLocked;

    public void Apply(GameSettingsMessage message)
    {
        SongSpeed = message.SongSpeed;
        NoteSpeed = message.NoteSpeed;
        ActiveModifiers = message.Modifiers;
        Difficulty = (ChartData.DifficultyLevel)message.Difficulty;
        NoFail = message.NoFail;
        DrumFills = message.DrumFills;
        StarPowerEnabled = message.StarPowerEnabled;
        // Marks that settings came from the server, while IsLocked is left as it was.
        IsDirty = true;
    }
}
