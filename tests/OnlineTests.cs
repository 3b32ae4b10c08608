using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CHNet.Server;
using LiteNetLib;
using LiteNetLib.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Online play: the lobby server in-process on 127.0.0.1, the game as one player and a raw LiteNetLib peer as another.</summary>
public class OnlineTests
{
	const string ToOnline = "0.1 key DownArrow down\n0.15 key DownArrow up\n0.2 key DownArrow down\n0.25 key DownArrow up\n"
		+ "0.3 key DownArrow down\n0.35 key DownArrow up\n0.4 key Return down\n0.45 key Return up\n";

	// The host picks versus, song selection, adds the song (Y) and readies (X); in the song she holds green and strums.
	static readonly string HostsAndPlays = "1.7 key RightArrow down\n1.75 key RightArrow up\n2 key Return down\n2.05 key Return up\n2.5 key Y down\n2.55 key Y up\n3 key X down\n3.05 key X up\n"
		+ "3.3 button 0 0 down\n" + string.Concat(Enumerable.Range(0, 20).Select(i => $"{3.4 + i * 0.1:0.00} button 0 5 down\n{3.43 + i * 0.1:0.00} button 0 5 up\n"));

	/// <summary>A second player (or spectator) speaking the protocol directly.</summary>
	class RawPeer
	{
		readonly NetManager manager;
		public NetPeer Server;
		public readonly List<(ServerOpcode opcode, byte[] body)> Received = new List<(ServerOpcode, byte[])>();

		public RawPeer(int port, string name, string password = "", bool spectate = false)
		{
			var listener = new EventBasedNetListener();
			manager = new NetManager(listener) { ChannelsCount = 2 };
			listener.PeerConnectedEvent += peer => Server = peer;
			listener.NetworkReceiveEvent += (peer, reader, channel, method) =>
			{
				Received.Add(((ServerOpcode)reader.GetByte(), reader.GetRemainingBytes()));
				reader.Recycle();
			};
			manager.Start();
			var data = new NetDataWriter();
			data.Put(CHNet.Core.Protocol.Version);
			data.Put(password);
			data.Put(spectate);
			var profile = new NetPlayerProfile();
			profile.playerName.CurrentValue = name;
			var message = new ProfileMessage();
			message.SetProfile(profile);
			data.PutBytesWithLength(message.Data);
			manager.Connect("127.0.0.1", port, data);
		}

		public void Poll() => manager.PollEvents();
		public void Stop() => manager.Stop();

		public void Send(NetMessage message)
		{
			var writer = new NetDataWriter();
			writer.Put((byte)message.Opcode);
			message.Serialize(writer);
			Server.Send(writer, DeliveryMethod.ReliableOrdered);
		}

		public List<T> Read<T>(ServerOpcode opcode) where T : NetMessage, new() =>
			Received.Where(r => r.opcode == opcode).Select(r =>
			{
				var message = new T();
				message.Deserialize(new NetDataReader(r.body));
				return message;
			}).ToList();

		public bool Has(GameStateType state) => Read<StatusMessage>(ServerOpcode.StatusUpdate).Any(s => s.State == state);
	}

	// Three green notes at 0.5, 0.75 and 1.0 s; the song ends at 1.5 s.
	const string Chart = "[Song]\n{\n  Resolution = 192\n}\n[SyncTrack]\n{\n  0 = B 120000\n}\n[Events]\n{\n  576 = E \"end\"\n}\n[ExpertSingle]\n{\n  192 = N 0 0\n  288 = N 0 0\n  384 = N 0 0\n}";

	/// <summary>A data folder with a profile, a song and the connection settings.</summary>
	static SongEntry MakeData(string name, int port, string password = "", int spectate = 0, int songSpeed = 100)
	{
		var data = new GameData().File("songs/song1/notes.chart", Chart).File("songs/song1/song.ini", "[song]\nname = Test Song\nartist = Tester\n")
			.File("profiles/player1.ini", "[Profile]\nplayer_name = " + name + "\n")
			.File("settings.ini", $"[Settings]\nserver_address = 127.0.0.1\nserver_port = {port}\nserver_password = {password}\nspectate = {spectate}\nsong_speed = {songSpeed}\n");
		data.Wav("songs/song1/song.wav", 3);
		return SongEntry.Load(data.PathOf("songs/song1"));
	}

	/// <summary>Starts the game with the input script; each frame the server and the peers are polled and then act.</summary>
	static (string log, string screen) Run(string script, float seconds, LobbyServer server, Func<RawPeer[]> peers, Action act = null)
	{
		var log = new List<string>();
		Action<string> print = Debug.Logged;
		Debug.Logged = line => log.Add(line);
		try
		{
			Host.Start("Main Menu", script);
			Action input = Engine.BeforeFrame;
			Engine.BeforeFrame = () =>
			{
				input();
				server?.PollEvents();
				foreach (RawPeer peer in peers())
					peer?.Poll();
				act?.Invoke();
			};
			Host.Run(seconds);
			return (string.Join("\n", log), Host.Screen());
		}
		finally
		{
			Debug.Logged = print;
		}
	}

	[Fact]
	public void TwoPlayersMeetChatChooseASongPlayItTogetherAndGetBothResults()
	{
		var server = new LobbyServer("");
		Assert.True(server.Start(0));
		SongEntry song = MakeData("Alice", server.Port, songSpeed: 110);
		RawPeer bob = null;
		bool chatted = false, readied = false, asked = false, played = false, finished = false;
		try
		{
			var (log, screen) = Run(ToOnline + "1.5 chat hello Bob\n" + HostsAndPlays, 6f, server, () => new[] { bob }, () =>
			{
				if (bob == null && server.PlayerCount == 1)
					bob = new RawPeer(server.Port, "Bob");
				if (bob?.Server == null) return;
				if (!chatted && (chatted = bob.Read<PlayerTextMessage>(ServerOpcode.Chat).Count == 1))
					bob.Send(new PlayerTextMessage { Text = "hi Alice" });
				if (!readied && (readied = bob.Read<SongRequest>(ServerOpcode.SONG_REQUEST).Count == 1))
					bob.Send(new SetlistState { IsReady = true });
				// Bob asks for the start, plays once it comes, and sends his results once Alice's are in.
				if (!asked && (asked = bob.Has(GameStateType.Gameplay)))
					bob.Send(new ClientCommandPacket());
				if (!played && (played = bob.Read<PlayerState>(ServerOpcode.PlayerState).Any(p => p.PlayerIndex == 5)))
					bob.Send(new PlayerState { Score = 456, Combo = 3 });
				if (!finished && (finished = bob.Read<PlayerSlot>(ServerOpcode.PlayerSlot).Count == 1))
					bob.Send(new PlayerSlot { statsTemp = new PlayerStats { score = 4560, notesHit = 2, totalNotes = 3, combo = 2 } });
			});
			Assert.DoesNotContain("Exception:", log);

			// Connected, each sees the other's profile, and the chat both ways.
			Assert.Contains("Chat: Joined: Bob", log);
			Assert.Contains("Chat: Alice: hello Bob", log);
			Assert.Contains("Chat: Bob: hi Alice", log);
			Assert.Equal(1, bob.Read<GameStateMessage>(ServerOpcode.GameState).Single().PlayerIndex);
			var alice = new NetPlayerProfile();
			var profile = bob.Read<ProfileMessage>(ServerOpcode.ProfileUpdate).Single();
			profile.ReadProfile(alice, false);
			Assert.Equal((0, "Alice"), (profile.PlayerIndex, alice.playerName.CurrentValue));

			// The host's game mode reaches both.
			Assert.Equal(StrikeCore.GameMode.Versus, bob.Read<GameModeMessage>(ServerOpcode.GameMode).Single().GameMode);
			Assert.Equal(StrikeCore.GameMode.Versus, GlobalVariables.Instance.GameMode);

			// The lobby's settings, with the host's song speed, reach both before the song selection.
			Assert.Equal(110, bob.Read<GameSettingsMessage>(ServerOpcode.GameSettings).Single().SongSpeed);
			Assert.True(bob.Received.FindIndex(r => r.opcode == ServerOpcode.GameSettings) < bob.Received.FindIndex(r => r.opcode == ServerOpcode.StatusUpdate && r.body[0] == (byte)GameStateType.SongSelection));
			Assert.Equal((110, true), (GlobalVariables.Instance.Settings.SongSpeed, GlobalVariables.Instance.Settings.IsDirty));

			// The host's song is requested for all, and the setlist starts when both are ready.
			var request = bob.Read<SongRequest>(ServerOpcode.SONG_REQUEST).Single();
			Assert.Equal((song.checksum, 0), (request.Checksum, (int)request.PlayerIndex));
			Assert.True(bob.Read<SetlistState>(ServerOpcode.SETLIST_STATE).Single().IsReady);
			Assert.Equal("Gameplay", SceneManager.GetActiveScene().name);
			Assert.Equal("Test Song", GlobalVariables.Instance.CurrentSong.Name);

			// Both players by slot; the song starts once, on the start (player index 5) that comes after both asked for it.
			GameManager game = GameManager.Instance;
			Assert.Equal(new[] { "Alice", "Bob" }, game.Players.Select(p => p.Input.Profile.playerName.CurrentValue));
			Assert.Single(log.Split('\n'), line => line.StartsWith("Song started: Test Song"));
			int start = bob.Received.FindIndex(r => r.opcode == ServerOpcode.PlayerState && r.body[0] == 5);
			int aliceAsked = bob.Received.FindIndex(r => r.opcode == ServerOpcode.ClientCommand && r.body[0] == 0);
			Assert.True(aliceAsked >= 0 && aliceAsked < start);

			// Bob's state moves his player; the game sends Alice's, and her results at the song's end, with her slot.
			Assert.Equal((456, 3), (game.Players[1].Score, game.Players[1].CurrentCombo));
			Assert.Contains(bob.Read<PlayerState>(ServerOpcode.PlayerState), s => s.PlayerIndex == 0 && s.Score > 0);
			PlayerSlot results = bob.Read<PlayerSlot>(ServerOpcode.PlayerSlot).Single();
			Assert.Equal((0, game.Players[0].Score, 3), (results.playerIndex, results.statsTemp.score, results.statsTemp.notesHit));

			// With both results in, the lobby shows them: Bob's as he sent them, the team and the winner.
			Assert.True(bob.Has(GameStateType.Results));
			Assert.Equal("ResultsScreen", OnlineLobbyMenu.Instance.GetCurrentBehaviour().GetType().Name);
			Assert.Equal(4560, VersusScoring.Players[1].score);
			Assert.Contains($"Canvas/Results/Stats: \"Alice: score {results.statsTemp.score}, notes 3/3, best streak 1, stars", screen);
			Assert.Contains("Bob: score 4560, notes 2/3, best streak 2, stars 7\nTeam: score " + (results.statsTemp.score + 4560) + ", stars 7\nWinner: Bob\"", screen);
		}
		finally
		{
			bob?.Stop();
			server.Stop();
		}
	}

	[Fact]
	public void TheOtherPlayerLeavingMidSongLosesTheirSlotAndTheResultsComeWithoutThem()
	{
		var server = new LobbyServer("");
		Assert.True(server.Start(0));
		MakeData("Alice", server.Port);
		RawPeer bob = null;
		bool readied = false, asked = false, left = false;
		try
		{
			var (log, screen) = Run(ToOnline + HostsAndPlays, 6f, server, () => new[] { bob }, () =>
			{
				if (bob == null && server.PlayerCount == 1)
					bob = new RawPeer(server.Port, "Bob");
				if (bob?.Server == null || left) return;
				if (!readied && (readied = bob.Read<SongRequest>(ServerOpcode.SONG_REQUEST).Count == 1))
					bob.Send(new SetlistState { IsReady = true });
				if (!asked && (asked = bob.Has(GameStateType.Gameplay)))
					bob.Send(new ClientCommandPacket());
				if (left = bob.Read<PlayerState>(ServerOpcode.PlayerState).Any(p => p.PlayerIndex == 5))
					bob.Stop();
			});
			Assert.DoesNotContain("Exception:", log);
			Assert.Contains("Chat: Disconnected: Bob", log);
			GameManager game = GameManager.Instance;
			Assert.False(game.Players[1].gameObject.activeSelf);
			Assert.Contains(1, game.GetComponent<ScoreManager_Versus>().RemovedPlayers);
			Assert.Equal("ResultsScreen", OnlineLobbyMenu.Instance.GetCurrentBehaviour().GetType().Name);
			Assert.Matches("Canvas/Results/Stats: \"Alice: score [1-9][0-9]*, notes 3/3, best streak 1, stars [0-9]\nTeam: score [1-9][0-9]*, stars [0-9]\nWinner: Alice\"", screen);
		}
		finally
		{
			bob?.Stop();
			server.Stop();
		}
	}

	[Fact]
	public void FailuresShowTheirMessageAndTheOtherPlayerLeavingMakesTheGameHost()
	{
		var server = new LobbyServer("secret");
		Assert.True(server.Start(0));
		int port = server.Port;
		RawPeer bob = null;
		try
		{
			// No server on the port: the connection times out and the game is back in the main menu.
			server.Stop();
			MakeData("Alice", port, "secret");
			var (log, screen) = Run(ToOnline, 8f, null, () => new RawPeer[0]);
			Assert.Contains("Chat: Could not connect to the server.", log);
			Assert.Contains("Canvas/Main Menu/Option 4: \"Online\"", screen);
			Assert.Null(CHNetManager.Instance.Lobby);

			Assert.True(server.Start(port));
			MakeData("Alice", port, "wrong");
			(log, screen) = Run(ToOnline, 2f, server, () => new RawPeer[0]);
			Assert.Contains("Chat: Wrong server password.", log);
			Assert.Contains("Canvas/Main Menu/Option 4: \"Online\"", screen);

			// A spectator needs someone to watch; the local player gets the slot back.
			MakeData("Sam", port, "secret", 1);
			(log, screen) = Run(ToOnline, 2f, server, () => new RawPeer[0]);
			Assert.Contains("Chat: There are no players to spectate.", log);
			Assert.Equal("Sam", GlobalVariables.Instance.Players[0].Profile.playerName.CurrentValue);
			Assert.Null(GlobalVariables.Instance.SpectatorPlayer);

			// Bob is the host; when he leaves, the game stays in the lobby and becomes the host.
			bob = new RawPeer(port, "Bob", "secret");
			for (int i = 0; i < 200 && bob.Server == null; i++)
			{
				server.PollEvents();
				bob.Poll();
				System.Threading.Thread.Sleep(10);
			}
			MakeData("Alice", port, "secret");
			(log, screen) = Run(ToOnline, 2f, server, () => new[] { bob }, () =>
			{
				if (server.PlayerCount == 2 && CHNetChatBox.Lines.Any(line => line.Contains("Joined: Bob")))
					bob.Stop();
			});
			Assert.DoesNotContain("Exception:", log);
			Assert.Contains("Chat: Disconnected: Bob", log);
			Assert.Contains("Chat: You are the host now.", log);
			Assert.Equal(1, OnlineLobbyMenu.Instance.LocalPeerIndex);
			Assert.Equal("Alice", GlobalVariables.Instance.Players[1].Profile.playerName.CurrentValue);
			Assert.Contains("Canvas/OnlineMenu/Game Mode: \"Quickplay\"", screen);
		}
		finally
		{
			bob?.Stop();
			server.Stop();
		}
	}
}
