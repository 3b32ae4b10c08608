using System;
using System.Collections.Generic;
using System.Net;
using LiteNetLib;
using LiteNetLib.Utils;
using StrikeCore;

/// <summary>
/// Values follow declaration order and go on the wire as one byte, so inserting or reordering gives
/// every later opcode a new number for the server.
/// </summary>
public enum ServerOpcode : byte
{
    GameState,
    StatusUpdate,
    ProfileUpdate,
    SongCheck,
    SongSync,
    ClientCommand,
    PeerDisconnected,
    GameMode,
    Chat,
    PlayerList,
    ConnectedCount,
    GameSettings,
    HostChanged,
    PlayerState,
    PlayerSlot,
    GameplayUpdate,
    Spawn,
    PING,
    SONG_REQUEST,
    SETLIST_STATE,
    SongInfo,
    SongChunk,
    RequestPlayers,
    LeaveRequest,
    SongSettings
}

/// <summary>
/// Also sent as a byte in StatusMessage; the BUTTON_ values also serve as the actions passed to
/// HandleAction.
/// </summary>
public enum GameStateType : byte
{
    OnlineMenu,
    SongSelection,
    PlayerSelection,
    Gameplay,
    Results,
    Restarting,
    Restart,
    ReloadGameplay,
    NextSong,
    MainMenu,
    BUTTON_B,
    BUTTON_U,
    BUTTON_X,
    BUTTON_Y,
}

public enum DeliveryMode
{
    Unreliable = DeliveryMethod.Unreliable,
    /// <summary>
    /// Reliable and ReliableUnordered have the same value, and SendNetMessage casts it back to
    /// DeliveryMethod.
    /// </summary>
    Reliable = DeliveryMethod.ReliableUnordered,
    ReliableUnordered = DeliveryMethod.ReliableUnordered,
    ReliableOrdered = DeliveryMethod.ReliableOrdered
}

public enum RejectReason : byte
{
    GenericServerIsFull,
    PlayerLimitReached,
    NoPlayersToSpectateFound,
    ServerVersionDidntMatch,
    ServerNotJoinable,
    PasswordNotMatched
}

public delegate void ActionCallback();

/// <summary>The handlers of the messages from the server, by opcode: the lobby's own, and each screen's,
/// which take the message while their screen is the current one.</summary>
public static class NetworkEvents
{
    /// <summary>
    /// Keyed by owner as well, so several screens can register the same opcode, and registering a
    /// pair again replaces its callback.
    /// </summary>
    static readonly Dictionary<(NetworkBehaviour, ServerOpcode), ActionCallback> handlers = new Dictionary<(NetworkBehaviour, ServerOpcode), ActionCallback>();

    /// <summary>The screen whose handlers are being registered; null for the lobby's.</summary>
    public static NetworkBehaviour Owner;

    public static void Register(ServerOpcode opcode, ActionCallback callback)
    {
        handlers[(Owner, opcode)] = callback;
    }

    public static bool TryGet(ServerOpcode opcode, out ActionCallback callback) =>
        handlers.TryGetValue((OnlineLobbyMenu.Instance?.GetCurrentBehaviour(), opcode), out callback) || handlers.TryGetValue((null, opcode), out callback);

    public static void Clear()
    {
        handlers.Clear();
    }
}

/// <summary>The body of the message being handled, read into message objects.</summary>
public class NetworkPeer
{
    NetDataReader data = new NetDataReader();

    public void SetSource(byte[] bytes)
    {
        // One reader is shared by every message and each body replaces the last, so a handler must
        // read during its callback.
        data = new NetDataReader(bytes);
    }

    public T Read<T>(T message) where T : INetSerializable
    {
        message.Deserialize(data);
        return message;
    }
}

/// <summary>A message from the server waiting to be handled on the game's thread.</summary>
public class PendingMessage
{
    readonly NetworkPeer peer;
    readonly ServerOpcode opcode;
    readonly byte[] body;

    public PendingMessage(NetworkPeer peer, ServerOpcode opcode, byte[] body)
    {
        this.peer = peer;
        this.opcode = opcode;
        this.body = body;
    }

    public void Process()
    {
        // Set first so the handler's Read sees this message's body; a message with no handler is
        // dropped.
        peer.SetSource(body);
        if (NetworkEvents.TryGet(opcode, out ActionCallback callback))
            callback();
    }
}

public class ConnectRequest
{
}

public class ConnectResponse
{
}

/// <summary>Where and how to join a lobby.</summary>
public class ConnectionSettings
{
    string address;
    readonly int port;
    readonly string password;
    readonly bool spectate;

    public ConnectionSettings(string address, int port, string password, bool spectate)
    {
        this.address = address;
        this.port = port;
        this.password = password;
        this.spectate = spectate;
    }

    /// <summary>
    /// Null when the address is not an IP literal, because host names are not resolved here.
    /// </summary>
    public IPEndPoint EndPoint => IPAddress.TryParse(address, out IPAddress ip) ? new IPEndPoint(ip, port) : null;
    public string GetAddress() => address;
    public void SetAddress(string value) => address = value;
    public int GetPort() => port;
    public string GetPassword() => password;
    public bool IsSpectating() => spectate;
}

/// <summary>A screen of the online session (menu, song selection, gameplay, results) as the lobby drives it.
/// The lobby calls every hook on the current screen; a screen overrides those it uses, the others do nothing.</summary>
public abstract class NetworkBehaviour
{
    protected abstract NetworkPeer Peer { get; }

    public NetworkPeer GetPeer() => Peer;

    public void RegisterAll()
    {
        NetworkEvents.Owner = this;
        RegisterHandlers();
        // Reset so that later Register calls go to the lobby again.
        NetworkEvents.Owner = null;
    }

    protected abstract void RegisterHandlers();

    public virtual void Prepare()
    {
        ResetState();
    }

    public virtual void OnEnter() { }

    public virtual void OnExit() { }

    public virtual bool HandleAction(GameStateType action) => false;

    public virtual bool OnStateChanged(GameStateType state) => false;

    public virtual void OnPlayerQuit(int playerIndex)
    {
        DeactivatePlayerSlot(playerIndex);
    }

    public virtual void OnPlayerReady(ClientCommandPacket packet) { }

    public virtual void HandleClientCommand(ClientCommandPacket command) { }

    public virtual void DeactivatePlayerSlot(int playerIndex) { }

    public virtual void TogglePause() { }

    public virtual void UpdateGameplay() { }

    public virtual void ResetState() { }
}
