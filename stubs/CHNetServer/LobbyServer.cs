// Stand-in for the game's online lobby server (CHNet.Server): a small LiteNetLib server on this machine
// that admits up to four players and spectators, gives each a slot, and passes the lobby's messages on.
using System.Collections.Generic;
using System.Net;
using CHNet.Core;
using LiteNetLib;
using LiteNetLib.Utils;

namespace CHNet.Server
{
	public class LobbyServer
	{
		readonly NetManager manager;
		readonly EventBasedNetListener listener = new EventBasedNetListener();
		readonly string password;
		readonly Dictionary<NetPeer, int> slots = new Dictionary<NetPeer, int>();
		readonly Dictionary<int, byte[]> profiles = new Dictionary<int, byte[]>();
		readonly List<NetPeer> spectators = new List<NetPeer>();
		readonly NetDataWriter writer = new NetDataWriter();
		int hostIndex;
		byte gameMode;
		GameStateType state = GameStateType.OnlineMenu;

		public int Port => manager.LocalPort;
		public int PlayerCount => slots.Count;

		public LobbyServer(string password)
		{
			this.password = password;
			manager = new NetManager(listener);
			listener.ConnectionRequestEvent += OnConnectionRequest;
			listener.PeerConnectedEvent += OnPeerConnected;
			listener.PeerDisconnectedEvent += OnPeerDisconnected;
			listener.NetworkReceiveEvent += OnReceive;
		}

		public bool Start(int port) => manager.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, port);
		public void PollEvents() => manager.PollEvents();
		public void Stop() => manager.Stop();

		void OnConnectionRequest(ConnectionRequest request)
		{
			NetDataReader data = request.Data;
			RejectReason? reason = null;
			if (data.GetString() != Protocol.Version) reason = RejectReason.ServerVersionDidntMatch;
			else if (data.GetString() != password) reason = RejectReason.PasswordNotMatched;
			else if (data.GetBool())
			{
				if (slots.Count == 0) reason = RejectReason.NoPlayersToSpectateFound;
			}
			else if (slots.Count >= Protocol.MaxPlayers) reason = RejectReason.PlayerLimitReached;
			if (reason != null)
			{
				var rejection = new NetDataWriter();
				rejection.Put((byte)reason.Value);
				request.Reject(rejection);
				return;
			}
			NetPeer peer = request.Accept();
			data = request.Data;
			data.GetString();
			data.GetString();
			if (data.GetBool())
			{
				spectators.Add(peer);
				return;
			}
			int slot = 0;
			while (slots.ContainsValue(slot)) slot++;
			if (slots.Count == 0) hostIndex = slot;
			slots[peer] = slot;
			profiles[slot] = data.GetBytesWithLength();
		}

		void OnPeerConnected(NetPeer peer)
		{
			int slot = slots.TryGetValue(peer, out int s) ? s : -1;
			Send(peer, new GameStateMessage { PlayerIndex = slot, HostIndex = hostIndex, GameMode = (StrikeCore.GameMode)gameMode, TickRate = 30 });
			foreach (var profile in profiles)
				if (profile.Key != slot)
					Send(peer, new ProfileMessage { PlayerIndex = profile.Key, Data = profile.Value });
			if (slot >= 0)
				Broadcast(new ProfileMessage { PlayerIndex = slot, Data = profiles[slot] }, peer);
			Send(peer, new StatusMessage { State = state });
			Broadcast(new ConnectedCountMessage { ConnectedCount = spectators.Count }, null);
		}

		void OnPeerDisconnected(NetPeer peer, DisconnectInfo info)
		{
			if (spectators.Remove(peer))
			{
				Broadcast(new ConnectedCountMessage { ConnectedCount = spectators.Count }, null);
				return;
			}
			if (!slots.TryGetValue(peer, out int slot)) return;
			slots.Remove(peer);
			profiles.Remove(slot);
			Broadcast(new PeerDisconnectMessage { PlayerIndex = slot }, null);
			if (slot == hostIndex && slots.Count > 0)
			{
				foreach (int other in slots.Values) { hostIndex = other; break; }
				Broadcast(new HostChangeMessage { HostIndex = hostIndex }, null);
			}
		}

		void OnReceive(NetPeer peer, NetPacketReader reader, byte channel, DeliveryMethod method)
		{
			var opcode = (ServerOpcode)reader.GetByte();
			int slot = slots.TryGetValue(peer, out int s) ? s : -1;
			switch (opcode)
			{
				case ServerOpcode.Chat:
					var text = new PlayerTextMessage();
					text.Deserialize(reader);
					text.PlayerIndex = slot;
					Broadcast(text, null);
					break;
				case ServerOpcode.ProfileUpdate:
					var profile = new ProfileMessage();
					profile.Deserialize(reader);
					profile.PlayerIndex = slot;
					profiles[slot] = profile.Data;
					Broadcast(profile, peer);
					break;
				case ServerOpcode.StatusUpdate:
					var status = new StatusMessage();
					status.Deserialize(reader);
					if (slot != hostIndex) break;
					state = status.State;
					Broadcast(status, null);
					break;
				case ServerOpcode.GameMode:
					var mode = new GameModeMessage();
					mode.Deserialize(reader);
					if (slot != hostIndex) break;
					gameMode = (byte)mode.GameMode;
					Broadcast(mode, null);
					break;
				case ServerOpcode.GameSettings:
					var settings = new GameSettingsMessage();
					settings.Deserialize(reader);
					if (slot == hostIndex) Broadcast(settings, null);
					break;
				case ServerOpcode.ClientCommand:
					Broadcast(new ClientCommandPacket { PlayerIndex = slot }, null);
					break;
				case ServerOpcode.PING:
					var ready = new PlayerStatus();
					ready.Deserialize(reader);
					ready.Slot = slot;
					ready.Ping = peer.Ping;
					Broadcast(ready, null);
					break;
				case ServerOpcode.RequestPlayers:
					Send(peer, new PlayerListMessage { SlotIdentifiers = SlotIdentifiers() });
					break;
				case ServerOpcode.LeaveRequest:
					peer.Disconnect();
					break;
				default:
					Relay(opcode, reader.GetRemainingBytes(), peer);
					break;
			}
		}

		short[] SlotIdentifiers()
		{
			var ids = new short[Protocol.MaxPlayers];
			for (int i = 0; i < ids.Length; i++) ids[i] = -1;
			foreach (int slot in slots.Values) ids[slot] = (short)slot;
			return ids;
		}

		List<NetPeer> Peers()
		{
			var peers = new List<NetPeer>();
			manager.GetConnectedPeers(peers);
			return peers;
		}

		void Send(NetPeer peer, NetMessage message)
		{
			writer.Reset();
			writer.Put((byte)message.Opcode);
			message.Serialize(writer);
			peer.Send(writer, DeliveryMethod.ReliableOrdered);
		}

		void Broadcast(NetMessage message, NetPeer except)
		{
			foreach (NetPeer peer in Peers())
				if (peer != except) Send(peer, message);
		}

		void Relay(ServerOpcode opcode, byte[] body, NetPeer from)
		{
			foreach (NetPeer peer in Peers())
			{
				if (peer == from) continue;
				writer.Reset();
				writer.Put((byte)opcode);
				writer.Put(body);
				peer.Send(writer, DeliveryMethod.ReliableOrdered);
			}
		}
	}
}
