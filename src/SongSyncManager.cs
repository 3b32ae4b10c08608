/*
 * Keeps an online session's song library and gameplay in step with the other peers.
 * SongSyncManager sends the local library's song hashes in chunks of at most 50, one chunk per
 * UpdateSync call while syncing is on. It reads back batches of availability flags, which it
 * writes onto consecutive songs before recounting them into a static total. GameplayPlayerSync
 * finds the game manager after a scene loads, asks once to start, and starts the song when a state
 * packet with PlayerIndex 5 arrives. It then sends local player state periodically or on change,
 * applies remote players' packets, and handles scene transitions in OnStateChanged.
 */
using StrikeCore;
using UnityEngine;

public class SongSyncManager
{
	public SongSyncManager(NetworkPeer peer)
	{
		this.peer = peer;
	}

	public void SendSongInfo()
	{
		OnlineLobbyMenu.Instance.SendNetMessage(new SongInfoPacket { Song = CurrentSong, SongCount = SongLibrary.SongCount }, DeliveryMode.Reliable, 0);
	}

	/// <summary>
	/// Each call advances sentCount by the chunk size, so 120 songs go out as 50, 50 and 20. The
	/// second check sits outside the first, so an empty library (0 == 0) clears isSyncing without
	/// sending anything.
	/// </summary>
	public void SendNextChunk()
	{
		if (this.sentCount < SongLibrary.SongCount)
		{
			int chunkSize = (SongLibrary.SongCount - this.sentCount > 50) ? 50 : (SongLibrary.SongCount - this.sentCount);
			// One packet object is reused for every chunk, so each send overwrites the previous
			// Count and Hashes; the byte cast is safe because chunkSize never exceeds 50.
			this.chunkPacket.Count = (byte)chunkSize;
			this.chunkPacket.Hashes = SongLibrary.GetSongHashes(this.sentCount, chunkSize);
			this.sentCount += chunkSize;
			OnlineLobbyMenu.Instance.SendNetMessage(this.chunkPacket, DeliveryMode.Reliable, 1);
		}
		if (this.sentCount == SongLibrary.SongCount)
		{
			this.isSyncing = false;
		}
	}

	/// <summary>
	/// Meant to be polled; it does nothing until BeginSongSync sets the flag, then sends one chunk
	/// per call.
	/// </summary>
	public void UpdateSync()
	{
		if (!this.isSyncing)
		{
			return;
		}
		this.SendNextChunk();
	}

	/// <summary>
	/// Only raises the flag; the actual sending happens over later UpdateSync calls.
	/// </summary>
	public void BeginSongSync()
	{
		this.isSyncing = true;
		CHNetChatBox.AddMessage("beginsongsync", "8EDC4F", true);
	}

	/// <summary>
	/// Reads one flag per song from scanIndex onward, stopping at the batch's Count or the library
	/// end. With scanIndex 100, batch Count 50 and 120 songs, only 20 flags are read and scanIndex
	/// becomes 120.
	/// </summary>
	public void CheckSongAvailability()
	{
		this.peer.Read<SongBatchReader>(this.batchReader);
		int count = 0;
		// The reader object is reused across batches, so it must be rewound before reading the new
		// contents.
		this.batchReader.Rewind();
		for (int i = this.scanIndex; i < SongLibrary.SongCount; i++)
		{
			SongLibrary.Songs[i].isAvailableOnline = this.batchReader.ReadBool();
			if (++count == this.batchReader.Count)
			{
				break;
			}
		}
		this.scanIndex += count;
		SongSyncManager.LastScannedIndex = this.scanIndex;
		// The total is rebuilt over the whole library, not just this batch, so flags from earlier
		// batches still count.
		SongSyncManager.OnlineSongCount = 0;
		foreach (SongEntry songEntry in SongLibrary.Songs)
		{
			if (songEntry.isAvailableOnline)
			{
				SongSyncManager.OnlineSongCount++;
			}
		}
	}

	public void OnExit()
	{
		this.isSyncing = false;
	}

	/// <summary>
	/// OnlineSongCount is not recalculated here and keeps its old value until the next
	/// CheckSongAvailability.
	/// </summary>
	public void ResetScan()
	{
		this.scanIndex = 0;
		SongLibrary.SetAllAvailableOnline(false);
	}

	/// <summary>
	/// Static, so every instance and SendSongInfo share the same current song.
	/// </summary>
	public static SongHash CurrentSong;

	private int sentCount;

	private int scanIndex;

	private bool isSyncing;

	public static int OnlineSongCount;

	public static int LastScannedIndex;

	private NetworkPeer peer;

	private SongBatchReader batchReader = new SongBatchReader();

	private SongChunkPacket chunkPacket = new SongChunkPacket();
}

public abstract class NetworkBehaviourBase : NetworkBehaviour
{
	protected override NetworkPeer Peer
	{
		get
		{
			// The peer is fetched from the lobby on every access rather than cached.
			return OnlineLobbyMenu.Instance.GetReader();
		}
	}
}

public class GameplayPlayerSync : NetworkBehaviourBase
{
	private GameManager gameManager;

	private BasePlayer localPlayer;

	private bool songStarted;

	private bool startRequested;

	private bool songEndSent;

	private bool suppressUpdates;

	private double nextUpdateTime;

	private const double UpdateInterval = 2.0;

	private void OnGameplayUpdateReceived()
	{
		// Incoming data is read into the same packet object the send methods fill, so a receive
		// overwrites any pending outgoing values.
		this.GetPeer().Read<GameplayUpdatePacket>(this.updatePacket);
		if (!this.IsValidPlayerIndex(this.updatePacket.PlayerIndex))
		{
			return;
		}
		this.gameManager.Players[this.updatePacket.PlayerIndex].SoloStats.ApplyStatus(this.updatePacket);
	}

	private bool IsValidPlayerIndex(int playerIndex)
	{
		// The Unity bool check on gameManager also treats a destroyed manager as missing.
		return this.gameManager && this.gameManager.Players != null && playerIndex >= 0 && playerIndex < this.gameManager.Players.Length;
	}

	public override void DeactivatePlayerSlot(int playerIndex)
	{
		if (!this.gameManager)
		{
			return;
		}
		if (this.gameManager.Players != null && playerIndex < this.gameManager.Players.Length)
		{
			this.gameManager.Players[playerIndex].gameObject.SetActive(false);
			// Standard mode keeps the player in scoring and deducts stars; any other mode removes
			// the player from versus scoring.
			if (GlobalVariables.Instance.CurrentGameMode == GameMode.Standard)
			{
				this.gameManager.GetComponent<ScoreManager>().DeductPlayerStars(playerIndex);
				return;
			}
			this.gameManager.GetComponent<ScoreManager_Versus>().RemovePlayer(playerIndex);
		}
	}

	public void HideFullCombo()
	{
		// The other peers receive this as a Spawn packet, and OnSpawnReceived disables the
		// full-combo indicator for this index.
		this.spawnPacket.PlayerIndex = (byte)OnlineLobbyMenu.Instance.LocalPeerIndex;
		this.SendSpawnRequest();
	}

	public void SendSpawnRequest()
	{
		OnlineLobbyMenu.Instance.SendNetMessage(this.spawnPacket, DeliveryMode.Reliable, 0);
	}

	protected override void RegisterHandlers()
	{
		NetworkEvents.Register(ServerOpcode.PlayerState, new ActionCallback(this.OnPlayerStateReceived));
		NetworkEvents.Register(ServerOpcode.PlayerSlot, new ActionCallback(this.OnPlayerSlotReceived));
		NetworkEvents.Register(ServerOpcode.GameplayUpdate, new ActionCallback(this.OnGameplayUpdateReceived));
		NetworkEvents.Register(ServerOpcode.Spawn, new ActionCallback(this.OnSpawnReceived));
	}

	private void OnPlayerStateReceived()
	{
		this.GetPeer().Read<PlayerState>(this.playerState);
		// A PlayerIndex of 5 starts the song exactly once; repeats are logged as errors. Other
		// indices are ignored until the song has started, and the local index is ignored so our
		// own state is never applied back.
		if (this.playerState.PlayerIndex == 5)
		{
			if (!this.songStarted)
			{
				this.gameManager.StartSong();
				this.songStarted = true;
				this.suppressUpdates = false;
				return;
			}
			Debug.LogError("Received too many song start packets!");
			return;
		}
		else
		{
			if (!this.songStarted)
			{
				return;
			}
			if (this.playerState.PlayerIndex == OnlineLobbyMenu.Instance.LocalPeerIndex)
			{
				Debug.Log("Received gameplay update for local player!");
				return;
			}
			if (!this.IsValidPlayerIndex(this.playerState.PlayerIndex))
			{
				return;
			}
			this.gameManager.Players[this.playerState.PlayerIndex].ApplyPlayerState(this.playerState);
			return;
		}
	}

	/// <summary>
	/// Identical to SendGameplayStateUpdate except that this uses ReliableUnordered delivery
	/// instead of Reliable.
	/// </summary>
	public void SendGameplayUpdate(int updateType, bool flag = false, int value = 0, int secondValue = 0, float floatValue = 0f)
	{
		this.updatePacket.UpdateType = (byte)updateType;
		this.updatePacket.Flag = flag;
		this.updatePacket.Value = value;
		this.updatePacket.SecondValue = secondValue;
		this.updatePacket.FloatValue = floatValue;
		OnlineLobbyMenu.Instance.SendNetMessage(this.updatePacket, DeliveryMode.ReliableUnordered, 0);
	}

	public override void TogglePause()
	{
		PauseMenu pauseMenu = Object.FindObjectOfType<PauseMenu>();
		if (pauseMenu)
		{
			pauseMenu.ShowHostMenu();
		}
	}

	public override void HandleClientCommand(ClientCommandPacket command)
	{
	}

	private void OnPlayerSlotReceived()
	{
		this.GetPeer().Read<PlayerSlot>(this.playerSlot);
		VersusScoring.ReplacePlayerSlot(this.playerSlot);
	}

	/// <summary>
	/// Before the start it waits out any fade, locates the manager and the local player (spectators
	/// have none), then sends a single start request. After the start it reports the song end once,
	/// or otherwise streams local state.
	/// </summary>
	public override void UpdateGameplay()
	{
		if (!this.songStarted)
		{
			if (FadeBehaviour.Instance.IsFading)
			{
				return;
			}
			if (!this.gameManager)
			{
				GameObject gameManagerObject = GameObject.Find("Game Manager");
				if (gameManagerObject)
				{
					this.gameManager = gameManagerObject.GetComponent<GameManager>();
				}
			}
			if (!this.localPlayer && !OnlineLobbyMenu.Instance.IsSpectator && this.gameManager != null && this.gameManager.Players != null && this.gameManager.Players.Length != 0)
			{
				this.localPlayer = this.gameManager.Players[OnlineLobbyMenu.Instance.LocalPeerIndex];
			}
			if (this.gameManager && (this.localPlayer || OnlineLobbyMenu.Instance.IsSpectator) && !this.startRequested)
			{
				this.startRequested = true;
				OnlineLobbyMenu.Instance.SendStartRequest();
				return;
			}
		}
		else
		{
			if (this.gameManager.SongEnded && !this.gameManager.IsPaused)
			{
				if (!this.songEndSent)
				{
					this.songEndSent = true;
					this.suppressUpdates = true;
					// A spectator has no stats to report, so it sends a start request instead;
					// either way suppressUpdates stops further state sends.
					if (OnlineLobbyMenu.Instance.IsSpectator)
					{
						OnlineLobbyMenu.Instance.SendStartRequest();
						return;
					}
					this.playerSlot.stats = VersusScoring.Players[OnlineLobbyMenu.Instance.LocalPeerIndex];
					OnlineLobbyMenu.Instance.SendNetMessage(this.playerSlot, DeliveryMode.Reliable, 0);
					return;
				}
			}
			else if (!this.suppressUpdates && !OnlineLobbyMenu.Instance.IsSpectator)
			{
				// Fills the reused playerState first so HasChanged can compare against it before
				// sending.
				this.localPlayer.SavePlayerState(this.playerState);
				if (this.gameManager.SongTime >= this.nextUpdateTime || this.playerState.HasChanged())
				{
					// With SongTime 4.1 and nextUpdateTime 4.0 a send happens and the next
					// periodic send is due at 6.1; a change sends immediately.
					this.nextUpdateTime = this.gameManager.SongTime + UpdateInterval;
					OnlineLobbyMenu.Instance.SendNetMessage(this.playerState, DeliveryMode.Unreliable, 0);
				}
			}
		}
	}

	private void OnSpawnReceived()
	{
		this.GetPeer().Read<SpawnPacket>(this.spawnPacket);
		if (!this.IsValidPlayerIndex(this.spawnPacket.PlayerIndex))
		{
			return;
		}
		this.gameManager.Players[this.spawnPacket.PlayerIndex].DisableFcIndicator();
	}

	public override void ResetState()
	{
		this.songStarted = false;
		this.startRequested = false;
		this.gameManager = null;
		this.localPlayer = null;
		this.songEndSent = false;
		// The first periodic send is due at song time 2.0 unless state changes earlier.
		// suppressUpdates is not cleared here but when the start packet arrives.
		this.nextUpdateTime = 2.0;
		GlobalVariables.Instance.Settings.IsLocked = false;
	}

	private PlayerState playerState = new PlayerState();

	private GameplayUpdatePacket updatePacket = new GameplayUpdatePacket();

	private PlayerSlot playerSlot = new PlayerSlot();

	private SpawnPacket spawnPacket = new SpawnPacket();

	public override bool OnStateChanged(GameStateType state)
	{
		// Set first so no state is sent during a transition; it stays true for the four handled
		// states and is cleared only for unhandled ones, which return false.
		this.suppressUpdates = true;
		if (state == GameStateType.Restart)
		{
			// Cached manager and player references are dropped so UpdateGameplay does not keep
			// using them after the transition.
			this.gameManager = null;
			this.localPlayer = null;
			Object.FindObjectOfType<GameManager>().Restart();
			return true;
		}
		if (state == GameStateType.ReloadGameplay)
		{
			this.gameManager = null;
			this.localPlayer = null;
			FadeBehaviour.Instance.LoadScene("Gameplay", 0f);
			return true;
		}
		if (state == GameStateType.NextSong)
		{
			this.gameManager = null;
			this.localPlayer = null;
			// The index is pre-incremented, so the entry after the current one is loaded.
			GlobalVariables.Instance.CurrentSong = SongLibrary.Setlist[++GlobalVariables.Instance.SetlistIndex];
			FadeBehaviour.Instance.LoadScene("Gameplay", 0f);
			return true;
		}
		if (state == GameStateType.MainMenu)
		{
			this.gameManager = null;
			this.localPlayer = null;
			// Leaving for the menu also ends setlist play, empties the setlist and resets the
			// audio song before loading the scene.
			GlobalVariables.Instance.ReturningToMenu = true;
			GlobalVariables.Instance.SetMenuState(true);
			GlobalVariables.Instance.IsPlayingSetlist = false;
			GlobalVariables.Instance.SetlistIndex = 0;
			SongLibrary.ClearSetlist();
			BassAudioManager.Instance.ResetSong();
			FadeBehaviour.Instance.LoadScene("Main Menu", 0f);
			return true;
		}
		this.suppressUpdates = false;
		return false;
	}

	/// <summary>
	/// Same fields as SendGameplayUpdate, but sent with Reliable delivery.
	/// </summary>
	public void SendGameplayStateUpdate(int updateType, bool flag = false, int value = 0, int secondValue = 0, float floatValue = 0f)
	{
		this.updatePacket.UpdateType = (byte)updateType;
		this.updatePacket.Flag = flag;
		this.updatePacket.Value = value;
		this.updatePacket.SecondValue = secondValue;
		this.updatePacket.FloatValue = floatValue;
		OnlineLobbyMenu.Instance.SendNetMessage(this.updatePacket, DeliveryMode.Reliable, 0);
	}
}
