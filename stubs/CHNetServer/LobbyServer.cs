// Stand-in for the game's online lobby server (CHNet.Server): a small LiteNetLib server on this machine
// that admits up to four players and spectators, gives each a slot, and passes the lobby's messages on;
// it gathers the players' song lists and tells each game which of its songs all players have; it turns song
// choices into requests, moves on from player selection, starts the setlist when all players are in and the song
// when every player and every connected spectator has asked for it, moves the lobby to the results when all
// players have sent theirs, and passes the host's restart, skip and end of the setlist to every game.
using System.Collections.Generic;
using System.Linq;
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
		readonly Dictionary<int, int> songCounts = new Dictionary<int, int>();
		readonly Dictionary<int, List<SongHash>> libraries = new Dictionary<int, List<SongHash>>();
		readonly List<NetPeer> spectators = new List<NetPeer>();
		readonly NetDataWriter writer = new NetDataWriter();
		readonly HashSet<int> readied = new HashSet<int>(), finished = new HashSet<int>();
		readonly HashSet<NetPeer> started = new HashSet<NetPeer>();
		int hostIndex, setlistCount, setlistIndex;
		bool songStarted;
		byte gameMode;
		GameStateType state = GameStateType.OnlineMenu;

		public int Port => manager.LocalPort;

		public LobbyServer(string password)
		{
			this.password = password;
			manager = new NetManager(listener) { ChannelsCount = 2 };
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
			bool spectate = false;
			if (data.GetString() != Protocol.Version) reason = RejectReason.ServerVersionDidntMatch;
			else if (data.GetString() != password) reason = RejectReason.PasswordNotMatched;
			else if (spectate = data.GetBool())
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
			byte[] profile = spectate ? null : data.GetBytesWithLength();
			NetPeer peer = request.Accept();
			if (spectate)
			{
				spectators.Add(peer);
				return;
			}
			int slot = 0;
			while (slots.ContainsValue(slot)) slot++;
			if (slots.Count == 0) hostIndex = slot;
			slots[peer] = slot;
			profiles[slot] = profile;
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
			System.Console.WriteLine("Server: " + (slot >= 0 ? "player " + slot : "spectator") + " joined");
		}

		void OnPeerDisconnected(NetPeer peer, DisconnectInfo info)
		{
			if (spectators.Remove(peer))
			{
				started.Remove(peer);
				Broadcast(new ConnectedCountMessage { ConnectedCount = spectators.Count }, null);
				Advance();
				return;
			}
			if (!slots.TryGetValue(peer, out int slot)) return;
			System.Console.WriteLine("Server: player " + slot + " left");
			slots.Remove(peer);
			profiles.Remove(slot);
			readied.Remove(slot);
			started.Remove(peer);
			finished.Remove(slot);
			songCounts.Remove(slot);
			libraries.Remove(slot);
			Broadcast(new PeerDisconnectMessage { PlayerIndex = slot }, null);
			CheckSongs();
			if (slot == hostIndex && slots.Count > 0)
			{
				foreach (int other in slots.Values) { hostIndex = other; break; }
				Broadcast(new HostChangeMessage { HostIndex = hostIndex }, null);
			}
			Advance();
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
					SetState(status.State == GameStateType.Restarting ? GameStateType.Restart : status.State);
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
					if (state == GameStateType.Gameplay) started.Add(peer);
					Advance();
					break;
				case ServerOpcode.SongSettings:
					var song = new SongSettings();
					song.Deserialize(reader);
					Broadcast(new SongRequest { Checksum = song.SongHash, PlayerIndex = (byte)slot, SongSpeed = song.SongSpeed }, null);
					setlistCount++;
					break;
				case ServerOpcode.SETLIST_STATE:
					var setlist = new SetlistState();
					setlist.Deserialize(reader);
					if (slot < 0) break;
					if (setlist.IsReady) readied.Add(slot);
					else
					{
						readied.Remove(slot);
						Broadcast(setlist, null);
					}
					Advance();
					break;
				case ServerOpcode.PlayerState:
				case ServerOpcode.GameplayUpdate:
				case ServerOpcode.PlayerSlot:
					// The player's index comes first in each of these: the sender's slot.
					byte[] body = reader.GetRemainingBytes();
					body[0] = (byte)slot;
					Relay(opcode, body, peer);
					if (opcode == ServerOpcode.PlayerSlot && state == GameStateType.Gameplay) finished.Add(slot);
					Advance();
					break;
				case ServerOpcode.PING:
					var ready = new PlayerStatus();
					ready.Deserialize(reader);
					ready.Slot = slot;
					ready.Ping = peer.Ping;
					Broadcast(ready, null);
					if (slot < 0 || state != GameStateType.PlayerSelection) break;
					if (ready.ReadyState == 0) readied.Remove(slot);
					else if (readied.Add(slot)) Broadcast(new ClientCommandPacket { PlayerIndex = slot }, null);
					Advance();
					break;
				case ServerOpcode.RequestPlayers:
					Send(peer, new PlayerListMessage { SlotIdentifiers = SlotIdentifiers() });
					// The host's Skip Song: the next song of the setlist, or the end of the setlist after the last.
					if (slot == hostIndex && state == GameStateType.Gameplay)
						SetState(++setlistIndex < setlistCount ? GameStateType.NextSong : GameStateType.MainMenu);
					break;
				case ServerOpcode.LeaveRequest:
					// The host's End Setlist.
					if (slot == hostIndex && state == GameStateType.Gameplay) SetState(GameStateType.MainMenu);
					else peer.Disconnect();
					break;
				case ServerOpcode.SongInfo:
					var info = new SongInfoPacket();
					info.Deserialize(reader);
					if (slot < 0) break;
					songCounts[slot] = info.SongCount;
					libraries[slot] = new List<SongHash>();
					writer.Reset();
					writer.Put((byte)ServerOpcode.SongSync);
					peer.Send(writer, DeliveryMethod.ReliableOrdered);
					CheckSongs();
					break;
				case ServerOpcode.SongChunk:
					var chunk = new SongChunkPacket();
					chunk.Deserialize(reader);
					if (slot < 0) break;
					libraries[slot].AddRange(chunk.Hashes);
					CheckSongs();
					break;
				default:
					Relay(opcode, reader.GetRemainingBytes(), peer);
					break;
			}
		}

		/// <summary>A screen's state becomes the lobby's; the others (restart, next song...) pass within the song's.
		/// Each player's status (ping) follows it.</summary>
		void SetState(GameStateType next)
		{
			if (next <= GameStateType.Results) state = next;
			if (next == GameStateType.SongSelection) setlistCount = setlistIndex = 0;
			readied.Clear();
			started.Clear();
			finished.Clear();
			songStarted = false;
			Broadcast(new StatusMessage { State = next }, null);
			foreach (var player in slots)
				Broadcast(new PlayerStatus { Slot = player.Value, Ping = player.Key.Ping }, null);
		}

		/// <summary>Once every player's song list is in, tells each game which of its songs every player has.</summary>
		void CheckSongs()
		{
			foreach (int slot in slots.Values)
				if (!libraries.TryGetValue(slot, out List<SongHash> songs) || songs.Count < songCounts[slot]) return;
			foreach (var player in slots)
			{
				var check = new SongBatchReader();
				check.SetFlags(libraries[player.Value].Select(song => libraries.Values.All(other => other.Contains(song))).ToArray());
				Send(player.Key, check);
			}
		}

		/// <summary>Moves the lobby on once every player has readied the setlist, every player and spectator has asked for the start,
		/// or every player has sent results.</summary>
		void Advance()
		{
			if (slots.Count == 0) return;
			if (state == GameStateType.PlayerSelection && readied.Count == slots.Count)
				SetState(GameStateType.SongSelection);
			else if (state == GameStateType.SongSelection && readied.Count == slots.Count)
			{
				Broadcast(new SetlistState { IsReady = true }, null);
				SetState(GameStateType.Gameplay);
			}
			else if (state == GameStateType.Gameplay && started.Count == slots.Count + spectators.Count && !songStarted)
			{
				songStarted = true;
				Broadcast(new PlayerState { PlayerIndex = 5 }, null);
			}
			else if (state == GameStateType.Gameplay && finished.Count == slots.Count)
				SetState(GameStateType.Results);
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
