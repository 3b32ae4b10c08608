/*
 * Connects a client to a lobby server through LiteNetLib, buffers what it receives and hands it
 * out once per game update, and switches between screen behaviours keyed by game state. Received
 * packets are split into an opcode byte and a copied payload and queued during PollEvents. Update
 * then drains the queue into the subclass's HandleMessage in arrival order, and lets the current
 * behaviour run. A subclass fills Behaviours and then calls Initialize, which registers only the
 * behaviours present at that moment.
 */
using System.Collections.Generic;
using System.Net;
using LiteNetLib;
using LiteNetLib.Utils;

/// <summary>The client of an online lobby: the connection to the server, the messages it sends and
/// receives, and the screens (behaviours) that the server's status updates switch between.</summary>
public abstract class NetworkMenuBase
{
    /// <summary>
    /// OnEnter switches only to states that have an entry here; a status naming any other state
    /// goes to the current screen instead.
    /// </summary>
    protected readonly Dictionary<GameStateType, NetworkBehaviour> Behaviours = new Dictionary<GameStateType, NetworkBehaviour>();
    /// <summary>
    /// One instance is used both for reading updates in OnEnter and for sending in ReturnToLobby,
    /// so a send overwrites the State that was last read.
    /// </summary>
    protected readonly StatusMessage statusMessage = new StatusMessage();
    protected readonly GameModeMessage gameModeMessage = new GameModeMessage();
    protected readonly ProfileMessage profileMessage = new ProfileMessage();
    protected readonly GameStateMessage gameStateMessage = new GameStateMessage();
    protected readonly PeerDisconnectMessage peerDisconnectMessage = new PeerDisconnectMessage();
    protected readonly ConnectedCountMessage connectedCountMessage = new ConnectedCountMessage();
    protected readonly PlayerTextMessage textMessage = new PlayerTextMessage();
    protected readonly GameSettingsMessage gameSettingsMessage = new GameSettingsMessage();
    protected readonly PlayerListMessage playerListMessage = new PlayerListMessage();
    protected readonly ClientCommandPacket clientCommandPacket = new ClientCommandPacket();
    protected readonly HostChangeMessage hostChangeMessage = new HostChangeMessage();
    protected readonly NetManager NetClient;
    readonly EventBasedNetListener listener = new EventBasedNetListener();
    /// <summary>
    /// Every queued PendingMessage shares this single reader.
    /// </summary>
    readonly NetworkPeer reader = new NetworkPeer();
    readonly NetDataWriter writer = new NetDataWriter();
    /// <summary>
    /// Kept apart from the writer that GetWriter returns, so the Reset in SendNetMessage cannot
    /// wipe data a caller is building there.
    /// </summary>
    readonly NetDataWriter sendWriter = new NetDataWriter();
    /// <summary>
    /// Filled by the receive event inside PollEvents and emptied in Update on the same call.
    /// </summary>
    readonly Queue<PendingMessage> pending = new Queue<PendingMessage>();
    NetPeer server;
    NetworkBehaviour current;

    protected NetworkMenuBase()
    {
        // A peer is dropped after 5000 ms of silence, and with two channels the channel given to
        // SendNetMessage must be 0 or 1.
        NetClient = new NetManager(listener) { UnconnectedMessagesEnabled = false, DisconnectTimeout = 5000, ChannelsCount = 2 };
        listener.PeerConnectedEvent += peer =>
        {
            server = peer;
            OnConnectionSucceeded(peer);
        };
        listener.PeerDisconnectedEvent += (peer, info) =>
        {
            server = null;
            OnConnectionFailed(peer, info);
        };
        listener.NetworkReceiveEvent += (peer, data, channel, method) =>
        {
            var opcode = (ServerOpcode)data.GetByte();
            // The payload is copied to an array because the next line recycles the reader that
            // owns it.
            pending.Enqueue(new PendingMessage(reader, opcode, data.GetRemainingBytes()));
            data.Recycle();
        };
    }

    public bool IsConnected => server != null;
    public int Ping => server == null ? 0 : server.Ping;
    /// <summary>Whether the current screen took the last status that named no screen.</summary>
    protected bool StateHandled { get; private set; }

    public abstract void HandleMessage(PendingMessage message);
    public abstract void OnChatReceived(string text, string color);
    public abstract void OnPeerConnected(IPEndPoint endPoint, ConnectRequest request, ConnectResponse response);
    public abstract void OnSystemMessage(string text);
    public abstract void OnConnectionFailed(NetPeer peer, DisconnectInfo disconnectInfo);
    public abstract void OnConnectionSucceeded(NetPeer peer);
    protected abstract void RegisterMessageTypes();
    protected abstract void RegisterNetworkHandlers();

    protected void Initialize()
    {
        NetworkEvents.Clear();
        RegisterMessageTypes();
        RegisterNetworkHandlers();
        foreach (NetworkBehaviour behaviour in Behaviours.Values)
            behaviour.RegisterAll();
    }

    /// <summary>A status update from the server: the screen it names becomes the current one.</summary>
    protected virtual void OnEnter()
    {
        reader.Read(statusMessage);
        if (!Behaviours.TryGetValue(statusMessage.State, out NetworkBehaviour next))
        {
            // Otherwise StateHandled is false, which includes the case where no screen is current
            // yet.
            StateHandled = current != null && current.OnStateChanged(statusMessage.State);
            if (StateHandled)
                current.ResetState();
            return;
        }
        // The old screen exits before the new one is prepared and entered.
        current?.OnExit();
        current = next;
        current.Prepare();
        current.OnEnter();
    }

    public bool HasBehaviour(GameStateType state) => Behaviours.ContainsKey(state);
    public NetworkBehaviour GetBehaviour(GameStateType state) => Behaviours[state];
    public NetworkBehaviour GetCurrentBehaviour() => current;
    public NetworkPeer GetReader() => reader;
    public NetDataWriter GetWriter() => writer;

    public void SendNetMessage(NetMessage message, DeliveryMode mode, int channel)
    {
        sendWriter.Reset();
        sendWriter.Put((byte)message.Opcode);
        message.Serialize(sendWriter);
        // When there is no server, nothing is sent and no error is raised.
        server?.Send(sendWriter, (byte)channel, (DeliveryMethod)mode);
    }

    /// <summary>Leaves the song for the lobby's online menu.</summary>
    public void ReturnToLobby()
    {
        statusMessage.State = GameStateType.OnlineMenu;
        SendNetMessage(statusMessage, DeliveryMode.ReliableOrdered, 0);
    }

    /// <summary>Receives what the server sent and hands it to its handlers, then lets the current screen run.</summary>
    public void Update()
    {
        // The connect, disconnect and receive handlers run inside this call, on the calling
        // thread.
        NetClient.PollEvents();
        while (pending.Count > 0)
            HandleMessage(pending.Dequeue());
        current?.UpdateGameplay();
    }

    public void Stop()
    {
        server?.Disconnect();
        NetClient.Stop();
        server = null;
    }
}
