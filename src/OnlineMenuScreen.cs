/*
 * Runs the online menu as a network screen state. On entry it clears the setlist and hands control
 * to the scene's OnlineMenu. If no OnlineMenu is loaded, it sets the menu state and reloads the
 * main menu scene instead. B goes back through the same OnlineMenu, a quitting player's profile
 * name is blanked, and exit ends the lobby session.
 */
using System;
using UnityEngine;

public class OnlineMenuScreen : NetworkBehaviourBase
{
    public override void OnEnter()
    {
        SongLibrary.ClearSetlist(); // the lobby's setlist starts anew each round
        if (!UnityEngine.Object.FindObjectOfType<OnlineMenu>())
        {
            // Back from a song: the main menu opens the lobby again.
            GlobalVariables.Instance.SetMenuState(true);
            FadeBehaviour.Instance.LoadScene("Main Menu", 0f);
            return;
        }
        UnityEngine.Object.FindObjectOfType<OnlineMenu>().OnEnter();
    }

    public override void OnPlayerQuit(int playerIndex)
    {
        PlayerProfileMenu.SetProfileName(playerIndex, string.Empty);
    }

    protected override void RegisterHandlers()
    {
    }

    public override void OnExit()
    {
        OnlineLobbyMenu.Instance.Session.OnExit();
    }

    public override bool HandleAction(GameStateType action)
    {
        // Only B is consumed here; any other action returns false, reporting it as not handled.
        if (action != GameStateType.BUTTON_B)
        {
            return false;
        }
        UnityEngine.Object.FindObjectOfType<OnlineMenu>().Back();
        return true;
    }

    public OnlineMenuScreen()
    {
    }

    public override void Prepare()
    {
    }

    public override void OnPlayerReady(ClientCommandPacket packet)
    {
    }
}
