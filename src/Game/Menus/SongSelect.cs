using System;
using System.Linq;
using UnityEngine;

/// <summary>The list of songs: confirm plays the selected one, back returns to the main menu.</summary>
public class SongSelect : BaseMenu
{
    public GameObject MainMenuObject;

    protected override void OnEnable()
    {
        // Options follow SongLibrary.Songs order, so selectedIndex indexes Songs directly.
        menuStrings = SongLibrary.Songs.Select(song => song.Name_StrippedTags).ToArray();
        if (!CHNetManager.Instance.IsOnline) SongLibrary.ClearSetlist(); // offline, each visit makes its own setlist
        base.OnEnable();
    }

    /// <summary>Offline: Y adds the selected song to the setlist, X plays the setlist from its first song.</summary>
    protected override void Update()
    {
        // Base input is handled first, then the offline Y and X keys in the same frame.
        base.Update();
        if (CHNetManager.Instance.IsOnline) return;
        if (MenuInput.Pressed(KeyCode.Y, ActionIndex.ButtonY))
            SongLibrary.Setlist.Add(SongLibrary.Songs[selectedIndex]);
        else if (MenuInput.Pressed(KeyCode.X, ActionIndex.ButtonX) && SongLibrary.Setlist.Count > 0)
        {
            GlobalVariables.Instance.IsSetlistActive = true;
            GlobalVariables.Instance.SetlistIndex = 0;
            // The first setlist song is selected before HandleSelection, which plays whatever is
            // selected.
            SelectSong(SongLibrary.Setlist[0]);
            HandleSelection();
        }
    }

    public void SelectSong(SongEntry song)
    {
        SelectOption(SongLibrary.Songs.IndexOf(song), false);
    }

    public override void HandleSelection()
    {
        // Online, songs are added with Y and the setlist readied with X.
        if (CHNetManager.Instance.IsOnline) return;
        SongEntry song = SongLibrary.Songs[selectedIndex];
        GlobalVariables.Instance.CurrentSong = song;
        // The song speed is saved with the song before the gameplay scene loads.
        GlobalVariables.Instance.SavedSongSpeed = GameOptions.SongSpeed.CurrentValue;
        BassAudioManager.Instance.CurrentSong = song;
        BassAudioManager.Instance.PlayMenuSound(SoundEffectType.UIConfirm);
        FadeBehaviour.Instance.LoadScene("Gameplay", 0f);
    }

    public override void OnResume()
    {
        // Online, back does not leave the song list.
        if (CHNetManager.Instance.IsOnline) return;
        BassAudioManager.Instance.PlayMenuSound(SoundEffectType.UICancel);
        gameObject.SetActive(false);
        MainMenuObject.SetActive(true);
    }

    /// <summary>Online: asks the lobby to add the selected song to the setlist.</summary>
    public void HandleButtonY()
    {
        if (!SongLibrary.Songs[selectedIndex].isAvailableOnline) return; // every player must have it
        ((SongSelectionScreen)OnlineLobbyMenu.Instance.GetBehaviour(GameStateType.SongSelection)).AddSong(SongLibrary.Songs[selectedIndex]);
    }

    /// <summary>Online: this player is ready to play the setlist.</summary>
    public void HandleButtonX()
    {
        ((SongSelectionScreen)OnlineLobbyMenu.Instance.GetBehaviour(GameStateType.SongSelection)).SetReadyRemote(true);
    }
}
