/*
 * Runs song selection as a network screen state. It sends the local player's song picks and ready
 * state to the server, and applies the server's song requests and setlist state to the scene's
 * SetlistMenu. Three message objects are kept and reused, each refilled before it is sent or read
 * into. Y and X go to SongSelect, a quitting player's name is cleared, and exit ends the lobby
 * session.
 */
using System;
using UnityEngine;

public class SongSelectionScreen : NetworkBehaviourBase
{
    private void OnSetlistStateReceived()
    {
        GetPeer().Read<SetlistState>(this.setlistState);
        SetlistMenu setlistMenu = UnityEngine.Object.FindObjectOfType<SetlistMenu>();
        // A ready state starts the setlist with false passed in; any other state resets the menu's
        // ready marks.
        if (this.setlistState.IsReady)
        {
            setlistMenu.StartSetlist(false);
            return;
        }
        setlistMenu.ResetReadyState();
    }

    public override void OnPlayerQuit(int playerIndex)
    {
        PlayerProfileMenu.SetProfileName(playerIndex, string.Empty);
    }

    public override bool HandleAction(GameStateType action)
    {
        if (action == GameStateType.BUTTON_Y)
        {
            UnityEngine.Object.FindObjectOfType<SongSelect>().HandleButtonY();
            return true;
        }
        if (action == GameStateType.BUTTON_X)
        {
            UnityEngine.Object.FindObjectOfType<SongSelect>().HandleButtonX();
            return true;
        }
        return false;
    }

    public override void OnEnter()
    {
    }

    public void SetReadyLocal(bool ready)
    {
        this.setlistState.IsReady = ready;
        // Sent Unreliable with a final argument of 1, unlike SetReadyRemote's ReliableOrdered with
        // 0, so this update can be dropped.
        OnlineLobbyMenu.Instance.SendNetMessage(this.setlistState, DeliveryMode.Unreliable, 1);
    }

    public void AddSong(SongEntry song)
    {
        this.songSettings.SongHash = SongLibrary.GetSongHash(song);
        // The song is identified by its library hash, and the current song speed option is sent
        // alongside it as a ushort.
        this.songSettings.SongSpeed = (ushort)GameOptions.SongSpeed.CurrentValue;
        OnlineLobbyMenu.Instance.SendNetMessage(this.songSettings, DeliveryMode.ReliableOrdered, 0);
    }

    public override void OnPlayerReady(ClientCommandPacket packet)
    {
    }

    public void SetReadyRemote(bool ready)
    {
        this.setlistState.IsReady = ready;
        OnlineLobbyMenu.Instance.SendNetMessage(this.setlistState, DeliveryMode.ReliableOrdered, 0);
    }

    private bool MatchesRequestedSong(SongEntry entry)
    {
        return entry.checksum.Equals(this.songRequest.Checksum);
    }

    private void OnSongRequestReceived()
    {
        GetPeer().Read<SongRequest>(this.songRequest);
        SongEntry songEntry = SongLibrary.Songs.Find(new Predicate<SongEntry>(this.MatchesRequestedSong));
        string text = "";
        // An index within the player list uses that player's profile name, so index 0 with two
        // players gives the first player's name. Any index past the end is labelled "Host".
        if (this.songRequest.PlayerIndex < GlobalVariables.Instance.Players.Count)
        {
            text = GlobalVariables.Instance.Players[this.songRequest.PlayerIndex].Profile.playerName.CurrentValue;
        }
        else
        {
            text = "Host";
        }
        // The name is resolved before this check, but an unknown checksum only logs an error and
        // adds nothing to the setlist.
        if (songEntry == null)
        {
            Debug.LogError("Server tried adding a song that doesn't exist!");
            return;
        }
        UnityEngine.Object.FindObjectOfType<SetlistMenu>().AddSong(songEntry, this.songRequest.SongSpeed, text);
    }

    public override void Prepare()
    {
    }

    protected override void RegisterHandlers()
    {
        NetworkEvents.Register(ServerOpcode.SONG_REQUEST, new ActionCallback(this.OnSongRequestReceived));
        NetworkEvents.Register(ServerOpcode.SETLIST_STATE, new ActionCallback(this.OnSetlistStateReceived));
    }

    public SongSelectionScreen()
    {
    }

    public override void OnExit()
    {
        OnlineLobbyMenu.Instance.Session.OnExit();
    }

    private SetlistState setlistState = new SetlistState();

    private SongRequest songRequest = new SongRequest();

    private SongSettings songSettings = new SongSettings();
}
