/*
 * Runs the results screen as a network screen state. On entry it collects every PlayerStatsBox,
 * hidden ones included, and shows all results if a GameManager exists. Ready commands, quits and
 * server pings update the box whose PlayerIndex matches. Y sets up a retry, B clears the setlist
 * and U returns to the menu. OnExit lets a spectator send at most one start request per Prepare
 * cycle.
 */
using StrikeCore;
using System;
using UnityEngine;

internal class ResultsScreen : NetworkBehaviourBase
{
    public override void OnEnter()
    {
        // Passing true also finds inactive boxes, so boxes hidden at this point still receive
        // status and ping updates.
        this.statsBoxes = UnityEngine.Object.FindObjectsOfType<PlayerStatsBox>(true);
        UnityEngine.Object.FindObjectOfType<GameManager>()?.Results.ShowAllResults();
    }

    protected override void RegisterHandlers()
    {
        NetworkEvents.Register(ServerOpcode.PING, new ActionCallback(this.OnPlayerStatusReceived));
    }

    public override void OnPlayerReady(ClientCommandPacket packet)
    {
        foreach (PlayerStatsBox playerStatsBox in this.statsBoxes)
        {
            if (playerStatsBox.PlayerIndex == packet.PlayerIndex)
            {
                playerStatsBox.SetStatusText("Ready");
            }
        }
    }

    public override bool HandleAction(GameStateType action)
    {
        if (action == GameStateType.BUTTON_Y)
        {
            UnityEngine.Object.FindObjectOfType<EndOfSong>(true).Hide();
            // Y hides the end-of-song panel and flags the song for a retry rather than a jump to
            // song select.
            GlobalVariables.Instance.skipToSongSelect = false;
            GlobalVariables.Instance.retrySong = true;
            return true;
        }
        if (action == GameStateType.BUTTON_B)
        {
            UnityEngine.Object.FindObjectOfType<EndOfSong>(true).Hide();
            SongLibrary.ClearSetlist();
            // With statsBoxes null, later quit and ping handling loops over an empty array, and
            // the next OnExit rescans instead of requesting a start.
            this.statsBoxes = null;
            return true;
        }
        if (action == GameStateType.BUTTON_U)
        {
            UnityEngine.Object.FindObjectOfType<EndOfSong>(true).ReturnToMenu();
            this.statsBoxes = null;
            return true;
        }
        return false;
    }

    public override void OnPlayerQuit(int playerIndex)
    {
        foreach (PlayerStatsBox playerStatsBox in this.statsBoxes ?? Array.Empty<PlayerStatsBox>())
        {
            if (playerStatsBox.PlayerIndex == playerIndex)
            {
                playerStatsBox.SetStatusText("netQuit");
            }
        }
    }

    private void OnPlayerStatusReceived()
    {
        GetPeer().Read<PlayerStatus>(this.playerStatus);
        foreach (PlayerStatsBox playerStatsBox in this.statsBoxes ?? Array.Empty<PlayerStatsBox>())
        {
            if (playerStatsBox.PlayerIndex == this.playerStatus.Slot)
            {
                playerStatsBox.UpdatePing(this.playerStatus.Ping);
            }
        }
    }

    public override void OnExit()
    {
        // With no boxes held (after B or U, or none found), exit only rescans the scene without
        // the inactive flag and returns. The spectator start request happens only on an exit where
        // boxes are present.
        if (this.statsBoxes == null || this.statsBoxes.Length == 0)
        {
            this.statsBoxes = UnityEngine.Object.FindObjectsOfType<PlayerStatsBox>();
            return;
        }
        if (OnlineLobbyMenu.Instance.IsSpectator && !this.startRequested)
        {
            // The flag is set before sending and is reset only by Prepare, so repeated exits send
            // one request.
            this.startRequested = true;
            OnlineLobbyMenu.Instance.SendStartRequest();
        }
    }

    public override void Prepare()
    {
        this.startRequested = false;
    }

    private PlayerStatus playerStatus = new PlayerStatus();

    private PlayerStatsBox[] statsBoxes;

    private bool startRequested;

    public ResultsScreen()
    {
    }
}
