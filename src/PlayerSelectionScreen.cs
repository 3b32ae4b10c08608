/*
 * Runs player selection as a network screen state. Prepare gathers every PlayerSelectionMenu in
 * the scene. Server ping packets and ready commands are then routed to the menu whose PlayerIndex
 * matches the packet's slot or player. U and B are forwarded to the scene's PlayerSelectionCanvas,
 * and a quitting player's profile name is cleared.
 */
using StrikeCore;
using System;
using UnityEngine;

internal class PlayerSelectionScreen : NetworkBehaviourBase
{
    public override void OnEnter()
    {
    }

    public override bool HandleAction(GameStateType action)
    {
        if (action == GameStateType.BUTTON_U)
        {
            UnityEngine.Object.FindObjectOfType<PlayerSelectionCanvas>().HandleButtonU();
            return true;
        }
        if (action == GameStateType.BUTTON_B)
        {
            UnityEngine.Object.FindObjectOfType<PlayerSelectionCanvas>().GoBack();
            return true;
        }
        return false;
    }

    /// <summary>
    /// A single instance that each incoming ping is read into, so its fields hold only the latest
    /// packet.
    /// </summary>
    private PlayerStatus playerStatus = new PlayerStatus();

    public PlayerSelectionScreen()
    {
    }

    public override void OnExit()
    {
    }

    private void OnPlayerStatusReceived()
    {
        // Prepare must have run before pings or ready commands arrive, because both loops iterate
        // selectionMenus without a null check.
        GetPeer().Read<PlayerStatus>(this.playerStatus);
        foreach (PlayerSelectionMenu playerSelectionMenu in this.selectionMenus)
        {
            if (playerSelectionMenu.PlayerIndex == this.playerStatus.Slot)
            {
                playerSelectionMenu.UpdatePing(this.playerStatus.Ping);
            }
        }
    }

    public override void Prepare()
    {
        this.selectionMenus = UnityEngine.Object.FindObjectsOfType<PlayerSelectionMenu>();
    }

    protected override void RegisterHandlers()
    {
        NetworkEvents.Register(ServerOpcode.PING, new ActionCallback(this.OnPlayerStatusReceived));
    }

    public override void OnPlayerReady(ClientCommandPacket packet)
    {
        foreach (PlayerSelectionMenu playerSelectionMenu in this.selectionMenus)
        {
            if (playerSelectionMenu.PlayerIndex == packet.PlayerIndex)
            {
                playerSelectionMenu.SetReady();
            }
        }
    }

    public override void OnPlayerQuit(int playerIndex)
    {
        PlayerProfileMenu.SetProfileName(playerIndex, string.Empty);
    }

    /// <summary>
    /// Filled once by Prepare and not refreshed afterwards, so menus created later get no ping or
    /// ready updates.
    /// </summary>
    private PlayerSelectionMenu[] selectionMenus;
}
