/*
 * Main menu parts: MenuMusic plays the library's song previews one after another. News reads
 * records from news.json and shows the selected one. SongScan refreshes the song list and reports
 * how many songs were found. The remaining classes are flags and stubs read by other menus; the
 * online updater only marks its check as done.
 */
using System.Collections;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>Previews of the library's songs played behind the main menu.</summary>
public class MenuMusic : MonoBehaviour
{
    public TextMeshProUGUI NowPlaying;
    /// <summary>
    /// Starts at -1 so the first ChangeSong picks song 0.
    /// </summary>
    int songIndex = -1;

    public void StartMusic()
    {
        enabled = true;
        // If audio is already playing, its title is shown and the song is not restarted.
        if (BassAudioManager.Instance.IsPlaying) NowPlaying.text = Title(BassAudioManager.Instance.CurrentSong);
        else if (SongLibrary.SongCount > 0) ChangeSong(true);
    }

    static string Title(SongEntry song) => song.Name_StrippedTags + " - " + song.Artist;

    /// <summary>Moves to the next song; it is played when play is set, else the music stops.</summary>
    public void ChangeSong(bool play)
    {
        // Disabling the component stops Update, which would otherwise see nothing playing and
        // start the next song in the same frame.
        if (!play)
        {
            BassAudioManager.Instance.StopPlayback();
            enabled = false;
            return;
        }
        // Wraps around the library: with 3 songs, successive calls pick 0, 1, 2, 0. StartMusic and
        // Update call it only when there is at least one song, so the remainder never divides by
        // zero.
        songIndex = (songIndex + 1) % SongLibrary.SongCount;
        SongEntry song = SongLibrary.Songs[songIndex];
        // The preview song also becomes the game's current song.
        BassAudioManager.Instance.CurrentSong = GlobalVariables.Instance.CurrentSong = song;
        BassAudioManager.Instance.LoadPreview(song);
        NowPlaying.text = Title(song);
    }

    /// <summary>Starts the next song once songs are known and when one ends.</summary>
    void Update()
    {
        BassAudioManager audio = BassAudioManager.Instance;
        // Checked every frame while enabled. A stopped track, or one whose position has reached
        // the longest length, advances to the next song.
        if (SongLibrary.SongCount > 0 && (!audio.IsPlaying || audio.GetPlaybackPosition() >= audio.LongestLength))
            ChangeSong(true);
    }

    public void EnableVolume()
    {
        BassAudioManager.Instance.SetGlobalVolume(-1);
    }
}

/// <summary>The news panel: records read from news.json in the data folder.</summary>
public class News : MonoBehaviour
{
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI BodyText;
    public bool loadingNews { get; private set; }
    public int newsIndex { get; private set; }
    /// <summary>
    /// This is Length - 1, the last valid index, not the number of records: 3 records give 2, and
    /// an empty list gives -1. It is 0 before anything has loaded.
    /// </summary>
    public int newsCount => items == null ? 0 : items.Length - 1;
    NewsItem[] items;

    public static void MarkAsRead()
    {
    }

    public IEnumerator UpdateNews()
    {
        loadingNews = true;
        // The local file is read through UnityWebRequest so the coroutine can yield until the read
        // finishes.
        UnityWebRequest request = UnityWebRequest.Get(Path.Combine(Application.persistentDataPath, "news.json"));
        yield return request.SendWebRequest();
        try
        {
            // A failed request leaves an empty list rather than the previous records.
            items = request.result == UnityWebRequest.Result.Success ? JsonUtility.FromJson<NewsCollection>(request.downloadHandler.text).news : new NewsItem[0];
        }
        catch (System.Exception) // a broken news.json reads as a missing one
        {
            items = new NewsItem[0];
        }
        request.Dispose();
        // Cleared last, so a caller polling loadingNews sees the records already in place.
        loadingNews = false;
    }

    public void ToggleNewsPanel(bool open, int index)
    {
        TitleText.enabled = BodyText.enabled = open;
        if (open) UpdateNewsTabs(index);
    }

    public void UpdateNewsTabs(int index)
    {
        newsIndex = index;
        // An index past the end still updates newsIndex but leaves the shown text unchanged.
        if (newsIndex >= items.Length) return;
        TitleText.text = items[index].name + "  " + items[index].date;
        BodyText.text = items[index].excerpt;
    }

    public void moveNews(int index)
    {
        // Opens the record's url with the system's URL handler. An index past the end is ignored.
        if (index < items.Length) Application.OpenURL(items[index].url);
    }
}

/// <summary>The scan of the songs folder.</summary>
public class SongScan : MonoBehaviour
{
    public TextMeshProUGUI StatusText;
    public bool isScanning { get; private set; }
    public bool rescanSongs = true;

    void Awake()
    {
        // A rescan is requested only while the library holds no songs.
        ResetData(true);
    }

    public void ScanForSongs()
    {
        isScanning = true;
        // The refresh runs synchronously, so isScanning is never true across frames.
        SongLibrary.RefreshSongList();
        StatusText.text = string.Format(Localization.Strings.Get("songsFound"), SongLibrary.SongCount);
        isScanning = false;
        rescanSongs = false;
    }

    public void ResetData(bool rescan)
    {
        // Even when a rescan is asked for, it is dropped if songs are already known.
        rescanSongs = rescan && SongLibrary.SongCount == 0;
    }
}

/// <summary>Looks for new songs and source icons online. There is no such server here: the check ends at once.</summary>
public class RemoteIconAndSourceUpdater : MonoBehaviour
{
    public void CheckForUpdates(bool showPopup)
    {
        // Marks the check as done at once, so anything waiting on checkedNewSongs can go on.
        GlobalVariables.Instance.checkedNewSongs = true;
    }
}

public static class BuildInfo
{
    public static string patchedVersion = "v1.0.0";
    public static string updateHeader = "updateHeader";
    public static string updateSubHeader = "updateSubHeader";
    public static string updateLink = "";
}

public static class ColorProfileEditor
{
    public static bool Open;

    /// <summary>
    /// Only reads the flag. Whatever opens or closes the editor must set Open itself.
    /// </summary>
    public static bool IsOpen() => Open;
}

public static class SongPathsManager
{
    public static bool Open;

    public static bool IsOpen() => Open;
}
