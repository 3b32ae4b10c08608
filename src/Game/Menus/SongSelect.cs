using System;
using System.Linq;
using UnityEngine;

/// <summary>The list of songs: confirm plays the selected one, back returns to the main menu.</summary>
public class SongSelect : BaseMenu
{
    public GameObject MainMenuObject;

    protected override void OnEnable()
    {
        menuStrings = SongLibrary.Songs.Select(song => song.Name_StrippedTags).ToArray();
        base.OnEnable();
    }

    public void SelectSong(SongEntry song)
    {
        SelectOption(SongLibrary.Songs.IndexOf(song), false);
    }

    public override void HandleSelection()
    {
        SongEntry song = SongLibrary.Songs[selectedIndex];
        GlobalVariables.Instance.CurrentSong = song;
        BassAudioManager.Instance.CurrentSong = song;
        BassAudioManager.Instance.PlayMenuSound(SoundEffect2.UIConfirm);
        FadeBehaviour.Instance.LoadScene("Gameplay", 0f);
    }

    public override void OnResume()
    {
        BassAudioManager.Instance.PlayMenuSound(SoundEffect2.UICancel);
        gameObject.SetActive(false);
        MainMenuObject.SetActive(true);
    }

    public void HandleButtonY()
    {
        throw new NotImplementedException();
    }

    public void HandleButtonX()
    {
        throw new NotImplementedException();
    }
}
