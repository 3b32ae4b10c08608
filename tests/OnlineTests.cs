using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CHNet.Server;
using LiteNetLib;
using LiteNetLib.Utils;
using UnityEngine;
using Xunit;

/// <summary>Online play: the lobby server in-process on 127.0.0.1, the game as one player and a raw LiteNetLib peer as another.</summary>
public class OnlineTests
{
	/// <summary>
	/// Three Down presses from the first option reach Option 4, "Online", and Return opens it.
	/// </summary>
	const string ToOnline = "0.1 key DownArrow down\n0.15 key DownArrow up\n0.2 key DownArrow down\n0.25 key DownArrow up\n"
		+ "0.3 key DownArrow down\n0.35 key DownArrow up\n0.4 key Return down\n0.45 key Return up\n";

	/// <summary>
	/// A key tap: down at the given time, up 0.05 s later.
	/// </summary>
	static string Press(float time, string key) => $"{time} key {key} down\n{time + 0.05f} key {key} up\n";

	/// <summary>
	/// Gamepad button 16 on pad 0 is Start, which pauses the song.
	/// </summary>
	static string Pause(float time) => $"{time} button 0 16 down\n{time + 0.05f} button 0 16 up\n";

	// The host picks versus, goes on to player selection and readies (U); in song selection she tries Another Song (Y), which the
	// other player lacks, adds Test Song (the third) and readies (X); in the song she holds green and strums.
	static readonly string HostsAndPlays = Press(1.7f, "RightArrow") + Press(2f, "Return") + Press(2.3f, "U") + Press(2.8f, "Y") + Press(3f, "DownArrow") + Press(3.1f, "DownArrow")
		+ Press(3.3f, "Y") + Press(3.6f, "X") + "3.8 button 0 0 down\n" + string.Concat(Enumerable.Range(0, 20).Select(i => $"{3.9 + i * 0.1:0.00} button 0 5 down\n{3.93 + i * 0.1:0.00} button 0 5 up\n"));

	/// <summary>A second player (or spectator) speaking the protocol directly.</summary>
	class RawPeer
	{
		readonly NetManager manager;
		/// <summary>
		/// Stays null until the connection is accepted; Connect and the per-frame actions wait on
		/// it.
		/// </summary>
		public NetPeer Server;
		public readonly List<(ServerOpcode opcode, byte[] body)> Received = new List<(ServerOpcode, byte[])>();

		public RawPeer(int port, string name, SongHash[] songs, string password = "", bool spectate = false)
		{
			var listener = new EventBasedNetListener();
			manager = new NetManager(listener) { ChannelsCount = 2 };
			// The song list goes out as soon as the server accepts the peer, so the server has
			// Bob's checksums before any song is requested.
			listener.PeerConnectedEvent += peer =>
			{
				Server = peer;
				// Its song list, as a game's SongSyncManager sends it.
				Send(new SongInfoPacket { SongCount = songs.Length });
				Send(new SongChunkPacket { Count = (byte)songs.Length, Hashes = songs });
			};
			listener.NetworkReceiveEvent += (peer, reader, channel, method) =>
			{
				// The first byte is the opcode and the rest is the body. The body has to be copied
				// out before Recycle, because the reader goes back to LiteNetLib's pool.
				Received.Add(((ServerOpcode)reader.GetByte(), reader.GetRemainingBytes()));
				reader.Recycle();
			};
			manager.Start();
			var data = new NetDataWriter();
			// The connect data has a fixed order: protocol version, password, spectate flag, then
			// the length-prefixed profile. Reordering these fields changes what the receiving side
			// reads.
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

		/// <summary>
		/// The framing mirrors the receive side: opcode byte first, then the message body, sent
		/// reliable and ordered.
		/// </summary>
		public void Send(NetMessage message)
		{
			var writer = new NetDataWriter();
			writer.Put((byte)message.Opcode);
			message.Serialize(writer);
			Server.Send(writer, DeliveryMethod.ReliableOrdered);
		}

		/// <summary>
		/// Each call deserializes every message of that opcode received so far, so counts are
		/// cumulative over the whole connection.
		/// </summary>
		public List<T> Read<T>(ServerOpcode opcode) where T : NetMessage, new() =>
			Received.Where(r => r.opcode == opcode).Select(r =>
			{
				var message = new T();
				message.Deserialize(new NetDataReader(r.body));
				return message;
			}).ToList();

		/// <summary>
		/// True if that state was ever announced, not only if it is the current one.
		/// </summary>
		public bool Has(GameStateType state) => Read<StatusMessage>(ServerOpcode.StatusUpdate).Any(s => s.State == state);

		int handled;
		GameStateType state;

		/// <summary>As the other player's game: ready in player selection once the host is, ready for the setlist once a song is in it,
		/// and a start request in each song (also a restarted or the next one).</summary>
		public void Follow()
		{
			// Received keeps every message, so `handled` marks how far Follow got; each message is
			// acted on once, across calls.
			for (; handled < Received.Count; handled++)
			{
				var (opcode, body) = Received[handled];
				if (opcode == ServerOpcode.StatusUpdate)
					state = (GameStateType)body[0];
				// The first body byte 0 of a ClientCommand is used here as the host's ready; later
				// in the song the same value is the start request.
				if (opcode == ServerOpcode.ClientCommand && body[0] == 0 && state == GameStateType.PlayerSelection)
					Send(new PlayerStatus { ReadyState = 1 });
				else if (opcode == ServerOpcode.SONG_REQUEST)
					Send(new SetlistState { IsReady = true });
				else if (opcode == ServerOpcode.StatusUpdate && (state == GameStateType.Gameplay || state == GameStateType.Restart || state == GameStateType.NextSong))
					Send(new ClientCommandPacket());
			}
		}
	}

	// Three green notes at 0.5, 0.75 and 1.0 s; the song ends at 1.5 s.
	const string Chart = "[Song]\n{\n  Resolution = 192\n}\n[SyncTrack]\n{\n  0 = B 120000\n}\n[Events]\n{\n  576 = E \"end\"\n}\n[ExpertSingle]\n{\n  192 = N 0 0\n  288 = N 0 0\n  384 = N 0 0\n}";

	/// <summary>A data folder with a profile, the songs Test Song, Second Song and Another Song, and the connection settings;
	/// returns the checksums of the first two, which the other player has too.</summary>
	static SongHash[] MakeData(string name, int port, string password = "", int spectate = 0, int songSpeed = 100)
	{
		// With hide_remote_solo_counter on, the host hides the remote player's solo counter, which
		// the first test checks.
		var data = new GameData().File("profiles/player1.ini", "[Profile]\nplayer_name = " + name + "\n")
			.File("settings.ini", $"[Settings]\nserver_address = 127.0.0.1\nserver_port = {port}\nserver_password = {password}\nspectate = {spectate}\nsong_speed = {songSpeed}\nhide_remote_solo_counter = 1\n");
		string[] names = { "Test Song", "Second Song", "Another Song" };
		for (int i = 0; i < names.Length; i++)
		{
			// Only the third note's fret changes (0, 1, 2), so the three charts differ and each
			// song gets its own checksum.
			data.File($"songs/song{i}/notes.chart", Chart.Replace("384 = N 0", "384 = N " + i)).File($"songs/song{i}/song.ini", $"[song]\nname = {names[i]}\nartist = Tester\n");
			data.Wav($"songs/song{i}/song.wav", 3);
		}
		// Another Song's checksum is left out, so a peer given this list lacks that song.
		return new[] { SongEntry.Load(data.PathOf("songs/song0")).checksum, SongEntry.Load(data.PathOf("songs/song1")).checksum };
	}

	/// <summary>A raw peer, once the server has taken it.</summary>
	static RawPeer Connect(int port, string name, SongHash[] songs, LobbyServer server, bool spectate = false)
	{
		// The password is fixed at "secret", which matches the servers created with a password.
		// With 200 tries of about 10 ms each, the wait is about 2 s. The peer comes back even if
		// it never connected.
		var peer = new RawPeer(port, name, songs, "secret", spectate);
		for (int i = 0; i < 200 && peer.Server == null; i++)
		{
			server.PollEvents();
			peer.Poll();
			System.Threading.Thread.Sleep(10);
		}
		return peer;
	}

	/// <summary>Starts the game with the input script; each frame the server and the peers are polled and then act.</summary>
	static (string log, string screen) Run(string script, float seconds, LobbyServer server, Func<RawPeer[]> peers, Action act = null)
	{
		var log = new List<string>();
		// The log is captured for this run only; the finally block puts the previous handler back.
		Action<string> print = Debug.Logged;
		Debug.Logged = line => log.Add(line);
		try
		{
			Host.Start("Main Menu", script);
			// The scripted input runs first, then the server and peers are polled, then the test
			// acts. This way the action sees messages that arrived this frame.
			Action input = Engine.BeforeFrame;
			Engine.BeforeFrame = () =>
			{
				input();
				server?.PollEvents();
				// The array is rebuilt every frame because a peer may be created later, from
				// inside the action; null entries are skipped.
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

	// After the results the host goes back to the lobby (U) and on (confirm, U); the second setlist is Second Song and Test Song.
	// In the song she pauses (Start) and restarts it, pauses and skips to the next song, pauses and ends the setlist (confirm, Yes).
	static readonly string SecondRound = Press(6f, "U") + Press(6.5f, "Return") + Press(6.8f, "U") + Press(7.2f, "DownArrow") + Press(7.4f, "Y") + Press(7.6f, "DownArrow")
		+ Press(7.8f, "Y") + Press(8.1f, "X") + Pause(8.6f) + Press(8.8f, "DownArrow") + Press(9f, "Return") + Press(9.2f, "Return")
		+ Pause(9.8f) + Press(10f, "DownArrow") + Press(10.1f, "DownArrow") + Press(10.3f, "Return") + Press(10.5f, "Return")
		+ Pause(11f) + string.Concat(Enumerable.Range(0, 4).Select(i => Press(11.2f + i * 0.1f, "DownArrow"))) + Press(11.7f, "Return") + Press(11.9f, "Return");

	[Fact]
	public void TwoPlayersMeetChooseAndPlayASongTogetherGetBothResultsThenPlayTheNextSetlistThatTheHostRestartsSkipsAndEnds()
	{
		// Port 0 lets the system choose a free port; Port reports the one taken.
		var server = new LobbyServer("");
		Assert.True(server.Start(0));
		SongHash[] songs = MakeData("Alice", server.Port, songSpeed: 110);
		RawPeer bob = null;
		bool chatted = false, played = false, finished = false;
		string selection = null, results = null, solo = null;
		GameManager game = null;
		try
		{
			var (log, screen) = Run(ToOnline + "1.5 chat hello Bob\n" + HostsAndPlays + SecondRound, 12.5f, server, () => new[] { bob }, () =>
			{
				// Bob connects only once Alice is in the lobby, so she joins first and takes index
				// 0 while he takes index 1.
				if (bob == null && Host.Screen().Contains("Canvas/OnlineMenu/Latency: \"Latency"))
					bob = new RawPeer(server.Port, "Bob", songs);
				if (bob?.Server == null) return;
				bob.Follow();
				// The assignment in the condition makes Bob reply once, on the frame the first
				// chat message reaches him.
				if (!chatted && (chatted = bob.Read<PlayerTextMessage>(ServerOpcode.Chat).Count == 1))
					bob.Send(new PlayerTextMessage { Text = "hi Alice" });
				// Bob plays once the first song starts, and sends his results once Alice's are in.
				if (!played && (played = bob.Read<PlayerState>(ServerOpcode.PlayerState).Any(p => p.PlayerIndex == 5)))
				{
					bob.Send(new PlayerState { Score = 456, Combo = 3 });
					bob.Send(new GameplayUpdatePacket { UpdateType = 50 });
				}
				if (solo == null && GameManager.Instance?.Players?.Length == 2 && GameManager.Instance.Players[1].SoloStats.Percent == 50)
					solo = Host.Screen();
				// Bob's results go out only after Alice's PlayerSlot arrives, so the host gets
				// them second.
				if (!finished && (finished = bob.Read<PlayerSlot>(ServerOpcode.PlayerSlot).Count == 1))
					bob.Send(new PlayerSlot { stats = new PlayerStats { score = 4560, notesHit = 2, totalNotes = 3, combo = 2 } });
				// What the host sees in the first round's player selection and results.
				string current = OnlineLobbyMenu.Instance.GetCurrentBehaviour()?.GetType().Name;
				// This is overwritten every frame of player selection and stops once results are
				// captured. It ends up holding the last frame of the first round, after Alice's
				// ready.
				if (results == null && current == "PlayerSelectionScreen")
					selection = Host.Screen();
				if (results == null && current == "ResultsScreen")
					(results, game) = (Host.Screen(), GameManager.Instance);
			});
			Assert.DoesNotContain("Exception:", log);

			// Connected, each sees the other's profile, and the chat both ways; the host's own name is on her plate.
			Assert.Contains("Chat: Joined: Bob", log);
			Assert.Contains("Chat: Alice: hello Bob", log);
			Assert.Contains("Chat: Bob: hi Alice", log);
			Assert.Equal(1, bob.Read<GameStateMessage>(ServerOpcode.GameState).Single().PlayerIndex);
			var alice = new NetPlayerProfile();
			var profile = bob.Read<ProfileMessage>(ServerOpcode.ProfileUpdate).Single();
			profile.ReadProfile(alice, false);
			Assert.Equal((0, "Alice"), (profile.PlayerIndex, alice.playerName.CurrentValue));
			Assert.Contains("Canvas/OnlineMenu/Player 1: \"Alice\"", screen);
			Assert.Contains("Canvas/OnlineMenu/Player 2: \"Bob\"", screen);

			// The host's game mode reaches both.
			Assert.Equal(StrikeCore.GameMode.Versus, bob.Read<GameModeMessage>(ServerOpcode.GameMode).Single().GameMode);
			Assert.Equal(StrikeCore.GameMode.Versus, GlobalVariables.Instance.CurrentGameMode);

			// The lobby's settings, with the host's song speed, reach both before the song selection.
			Assert.All(bob.Read<GameSettingsMessage>(ServerOpcode.GameSettings), settings => Assert.Equal(110, settings.SongSpeed));
			// GameSettings has to arrive before the status that opens song selection.
			Assert.True(bob.Received.FindIndex(r => r.opcode == ServerOpcode.GameSettings) < bob.Received.FindIndex(r => r.opcode == ServerOpcode.StatusUpdate && r.body[0] == (byte)GameStateType.SongSelection));
			Assert.Equal((110, true), (GlobalVariables.Instance.Settings.SongSpeed, GlobalVariables.Instance.Settings.IsDirty));

			// Player selection shows both players; the host's U readies her, and Bob's ready opens the song selection.
			Assert.Contains("Canvas/OnlineMenu/Player Selection/Player 1/Name: \"Alice\"", selection);
			Assert.Contains("Canvas/OnlineMenu/Player Selection/Player 1/Status: \"Ready\"", selection);
			Assert.Contains("Canvas/OnlineMenu/Player Selection/Player 2/Name: \"Bob\"", selection);
			Assert.Matches("Canvas/OnlineMenu/Player Selection/Player 2/Ping: \"[0-9]+ ms\"", selection);
			Assert.True(bob.Has(GameStateType.SongSelection));

			// Another Song, which Bob lacks, can't be chosen; Test Song is requested for all, and the setlist starts when both are ready.
			// The second round's setlist is the one the lobby shows: Second Song, then Test Song.
			Assert.Equal(new[] { songs[0], songs[1], songs[0] }, bob.Read<SongRequest>(ServerOpcode.SONG_REQUEST).Select(request => request.Checksum));
			Assert.All(bob.Read<SongRequest>(ServerOpcode.SONG_REQUEST), request => Assert.Equal(0, request.PlayerIndex));
			Assert.All(bob.Read<SetlistState>(ServerOpcode.SETLIST_STATE), setlist => Assert.True(setlist.IsReady));

			// Both players by slot; the song starts once, on the start (player index 5) that comes after both asked for it.
			Assert.Equal(new[] { "Alice", "Bob" }, game.Players.Select(p => p.Input.Profile.playerName.CurrentValue));
			// The first body byte of a PlayerState is its player index.
			int start = bob.Received.FindIndex(r => r.opcode == ServerOpcode.PlayerState && r.body[0] == 5);
			int gameplay = bob.Received.FindIndex(r => r.opcode == ServerOpcode.StatusUpdate && r.body[0] == (byte)GameStateType.Gameplay);
			// The search starts at the Gameplay status, so only a start request made during the
			// song counts.
			int aliceAsked = bob.Received.FindIndex(gameplay, r => r.opcode == ServerOpcode.ClientCommand && r.body[0] == 0);
			Assert.True(gameplay < aliceAsked && aliceAsked < start);

			// Bob's state moves his player; the game sends Alice's, and her results at the song's end, with her slot.
			Assert.Equal((456, 3), (game.Players[1].Score, game.Players[1].CurrentCombo));
			// Bob's solo (50 %) is not shown: Alice hides a remote solo counter.
			Assert.Contains("Player 2/Overlay/Solo/Text: \"\"", solo);
			Assert.DoesNotContain("Player 2/Overlay/Solo/Box", solo);
			Assert.Contains(bob.Read<PlayerState>(ServerOpcode.PlayerState), s => s.PlayerIndex == 0 && s.Score > 0);
			PlayerSlot sent = bob.Read<PlayerSlot>(ServerOpcode.PlayerSlot).Single();
			Assert.Equal((0, game.Players[0].Score, 3), (sent.playerIndex, sent.stats.score, sent.stats.notesHit));

			// With both results in, the lobby shows them: Bob's as he sent them, the team and the winner, and each player's ping.
			Assert.True(bob.Has(GameStateType.Results));
			Assert.Equal(4560, VersusScoring.Players[1].score);
			Assert.Contains($"Canvas/Results/Stats: \"Alice: score {sent.stats.score}, notes 3/3, best streak 1, stars", results);
			// The team score is Alice's sent score plus Bob's 4560. Bob's best streak of 2 is the
			// combo he sent.
			Assert.Contains("Bob: score 4560, notes 2/3, best streak 2, stars 7\nTeam: score " + (sent.stats.score + 4560) + ", stars 7\nWinner: Bob\"", results);
			Assert.Matches("Canvas/Results/Player 2/Ping: \"[0-9]+ ms\"", results);

			// The host's Restart, Skip Song and End Setlist reach both games: Second Song again (no results sent), Test Song, the lobby.
			Assert.Equal(new[] { "Test Song", "Second Song", "Second Song", "Test Song" }, log.Split('\n').Where(line => line.StartsWith("Song started: ")).Select(line => line.Split(": ")[1].Split(" at ")[0]));
			Assert.True(bob.Has(GameStateType.Restart) && bob.Has(GameStateType.NextSong) && bob.Has(GameStateType.MainMenu));
			Assert.Equal("OnlineMenuScreen", OnlineLobbyMenu.Instance.GetCurrentBehaviour().GetType().Name);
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
		SongHash[] songs = MakeData("Alice", server.Port);
		RawPeer bob = null;
		bool left = false;
		try
		{
			var (log, screen) = Run(ToOnline + HostsAndPlays, 6.5f, server, () => new[] { bob }, () =>
			{
				if (bob == null && Host.Screen().Contains("Canvas/OnlineMenu/Latency: \"Latency"))
					bob = new RawPeer(server.Port, "Bob", songs);
				// After Bob stops, `left` keeps the stopped peer from being used again.
				if (bob?.Server == null || left) return;
				bob.Follow();
				// Bob leaves right at the song's start, without sending results, so the results
				// show only Alice.
				if (left = bob.Read<PlayerState>(ServerOpcode.PlayerState).Any(p => p.PlayerIndex == 5))
					bob.Stop();
			});
			Assert.DoesNotContain("Exception:", log);
			Assert.Contains("Chat: Disconnected: Bob", log);
			GameManager game = GameManager.Instance;
			Assert.False(game.Players[1].gameObject.activeSelf);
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
	public void FailuresShowTheirMessageASpectatorsResultsShowThePlayersPingsAndTheOtherPlayerLeavingMakesTheGameHost()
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

			// The server restarts on the same port, which the settings written next point to.
			Assert.True(server.Start(port));
			MakeData("Alice", port, "wrong");
			(log, screen) = Run(ToOnline, 2f, server, () => new RawPeer[0]);
			Assert.Contains("Chat: Wrong server password.", log);
			Assert.Contains("Canvas/Main Menu/Option 4: \"Online\"", screen);

			// A spectator needs someone to watch; the local player gets the slot back.
			SongHash[] songs = MakeData("Sam", port, "secret", 1);
			(log, screen) = Run(ToOnline, 2f, server, () => new RawPeer[0]);
			Assert.Contains("Chat: There are no players to spectate.", log);
			Assert.Equal("Sam", GlobalVariables.Instance.Players[0].Profile.playerName.CurrentValue);
			Assert.Null(GlobalVariables.Instance.SpectatorPlayer);

			// With Ann (host) and Ben in the lobby, it watches their song; their results come before its song ends, and show with their pings.
			var players = new[] { Connect(port, "Ann", songs, server), Connect(port, "Ben", songs, server) };
			bool asked = false, ready = false, requested = false, finished = false;
			(log, screen) = Run(ToOnline, 5f, server, () => players, () =>
			{
				// As a player's game, each asks for the start once the spectator's Gameplay scene is there.
				foreach (RawPeer player in players)
					if (!player.Has(GameStateType.Gameplay) || UnityEngine.Object.FindObjectOfType<GameManager>() != null)
						player.Follow();
				if (!asked && (asked = CHNetChatBox.Lines.Any(line => line.Contains("Connected to the server."))))
					players[0].Send(new StatusMessage { State = GameStateType.PlayerSelection });
				if (!ready && (ready = players[0].Has(GameStateType.PlayerSelection)))
					players[0].Send(new PlayerStatus { ReadyState = 1 });
				if (!requested && (requested = players[0].Has(GameStateType.SongSelection)))
					players[0].Send(new SongSettings { SongHash = songs[0] });
				// Both players send results once both have seen the start, so the spectator gets
				// them before its song ends.
				if (!finished && (finished = players.All(p => p.Read<PlayerState>(ServerOpcode.PlayerState).Any(s => s.PlayerIndex == 5))))
					foreach (RawPeer player in players)
						player.Send(new PlayerSlot { stats = new PlayerStats { score = 100, notesHit = 2, totalNotes = 3 } });
			});
			// The raw players stop before the asserts, so a failing assert does not leave them
			// connected.
			foreach (RawPeer player in players)
				player.Stop();
			Assert.DoesNotContain("Exception:", log);
			Assert.Contains("Canvas/Results/Stats: \"Ann: score 100, notes 2/3", screen);
			Assert.Matches("Canvas/Results/Player 1/Ping: \"[0-9]+ ms\"", screen);
			Assert.Matches("Canvas/Results/Player 2/Ping: \"[0-9]+ ms\"", screen);

			// Bob is the host; when he leaves, the game stays in the lobby and becomes the host.
			bob = Connect(port, "Bob", new SongHash[0], server);
			MakeData("Alice", port, "secret");
			(log, screen) = Run(ToOnline, 2f, server, () => new[] { bob }, () =>
			{
				// Bob leaves on the first frame after his join is announced.
				if (CHNetChatBox.Lines.Any(line => line.Contains("Joined: Bob")))
					bob.Stop();
			});
			Assert.DoesNotContain("Exception:", log);
			Assert.Contains("Chat: Disconnected: Bob", log);
			Assert.Contains("Chat: You are the host now.", log);
			Assert.Equal(1, OnlineLobbyMenu.Instance.LocalPeerIndex);
			Assert.Equal("Alice", GlobalVariables.Instance.Players[1].Profile.playerName.CurrentValue);
			Assert.Contains("Canvas/OnlineMenu/Game Mode: \"Quickplay\"", screen);
			// Her plate (the first) took the second slot's place with her name.
			Assert.Contains("Canvas/OnlineMenu/Player 1: \"Alice\"", screen);
		}
		finally
		{
			bob?.Stop();
			server.Stop();
		}
	}

	[Fact]
	public void ResultsPutAwayStillTakeAPingAndTheOtherPlayerLeavingAndUTakesTheHostBackToTheLobby()
	{
		var server = new LobbyServer("");
		Assert.True(server.Start(0));
		SongHash[] songs = MakeData("Alice", server.Port);
		RawPeer bob = null;
		bool finished = false, pinged = false, left = false;
		int pings = 0;
		try
		{
			// Alice puts the results away (Escape); Bob's ping status comes, then he leaves; U takes her back to the lobby.
			var (log, screen) = Run(ToOnline + HostsAndPlays + Press(7f, "Escape") + Press(8.5f, "U"), 10f, server, () => new[] { bob }, () =>
			{
				if (bob == null && Host.Screen().Contains("Canvas/OnlineMenu/Latency: \"Latency"))
					bob = new RawPeer(server.Port, "Bob", songs);
				if (bob?.Server == null || left) return;
				bob.Follow();
				if (!finished && (finished = bob.Read<PlayerSlot>(ServerOpcode.PlayerSlot).Count == 1))
					bob.Send(new PlayerSlot { stats = new PlayerStats { score = 100 } });
				// Bob acts only once the results screen is up and the EndOfSong object is gone.
				if (UnityEngine.Object.FindObjectOfType<EndOfSong>() != null || OnlineLobbyMenu.Instance.GetCurrentBehaviour()?.GetType().Name != "ResultsScreen") return;
				// The assignment is true, so this branch runs once, on the first such frame. It
				// records how many pings had arrived before Bob's status.
				if (!pinged && (pinged = true))
				{
					pings = bob.Read<PlayerStatus>(ServerOpcode.PING).Count;
					bob.Send(new PlayerStatus());
				}
				else if (bob.Read<PlayerStatus>(ServerOpcode.PING).Count > pings && (left = true))
					bob.Stop();
			});
			Assert.DoesNotContain("Exception:", log);
			Assert.True(left);
			Assert.Contains("Chat: Disconnected: Bob", log);
			Assert.Equal("OnlineMenuScreen", OnlineLobbyMenu.Instance.GetCurrentBehaviour().GetType().Name);
		}
		finally
		{
			bob?.Stop();
			server.Stop();
		}
	}

	[Fact]
	public void TheSongStartsOnlyOnceEveryPlayerAndEveryConnectedSpectatorHasAskedForIt()
	{
		var server = new LobbyServer("secret");
		Assert.True(server.Start(0));
		var peers = new List<RawPeer>();
		// This waits at most 50 rounds of about 10 ms and ends early once `done` holds.
		void Poll(Func<bool> done)
		{
			for (int i = 0; i < 50 && !done(); i++)
			{
				server.PollEvents();
				foreach (RawPeer peer in peers)
					peer.Poll();
				System.Threading.Thread.Sleep(10);
			}
		}
		try
		{
			// Ann hosts and Ben plays; Cat and Dan watch. Ann takes the lobby to the song and both players ask for the start.
			foreach (string name in new[] { "Ann", "Ben", "Cat", "Dan" })
				peers.Add(Connect(server.Port, name, new SongHash[0], server, name == "Cat" || name == "Dan"));
			// As the host, Ann moves the lobby into the song.
			peers[0].Send(new StatusMessage { State = GameStateType.Gameplay });
			Poll(() => peers.All(p => p.Has(GameStateType.Gameplay)));
			peers[0].Send(new ClientCommandPacket());
			peers[1].Send(new ClientCommandPacket());
			Func<bool> started = () => peers[0].Read<PlayerState>(ServerOpcode.PlayerState).Any(s => s.PlayerIndex == 5);
			Poll(started);
			// Both players have asked, but the spectators Cat and Dan have not, so the song must
			// not have started.
			Assert.False(started());

			// Dan leaves before asking: Cat is still waited for, and the song starts once she asks.
			peers[3].Stop();
			// This waits until Cat is told the connected count is 1, so the server has processed
			// Dan's leaving.
			Poll(() => peers[2].Read<ConnectedCountMessage>(ServerOpcode.ConnectedCount).Any(c => c.ConnectedCount == 1));
			Poll(started);
			Assert.False(started());
			peers[2].Send(new ClientCommandPacket());
			Poll(started);
			Assert.True(started());
		}
		finally
		{
			foreach (RawPeer peer in peers)
				peer.Stop();
			server.Stop();
		}
	}
}
