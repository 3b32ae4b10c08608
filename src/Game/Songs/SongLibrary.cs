using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>The songs found under the data folder's songs/, and the setlist.</summary>
public static class SongLibrary
{
    public static readonly List<SongEntry> Songs = new List<SongEntry>();
    public static readonly List<SongEntry> Setlist = new List<SongEntry>();
    public static readonly List<string> songPaths = new List<string>();
    public static bool Allowed = true;
    public static SongEntry Selected;

    public static int SongCount => Songs.Count;

    public static string SongsFolder => Path.Combine(Application.persistentDataPath, "songs");

    /// <summary>Finds every folder under songs/ that holds a notes.chart.</summary>
    public static void RefreshSongList()
    {
        Songs.Clear();
        songPaths.Clear();
        if (!Directory.Exists(SongsFolder)) return;
        foreach (string chart in Directory.GetFiles(SongsFolder, "notes.chart", SearchOption.AllDirectories))
        {
            string folder = Path.GetDirectoryName(chart);
            songPaths.Add(folder);
            Songs.Add(SongEntry.Load(folder));
        }
        Songs.Sort((a, b) => string.Compare(a.Name_StrippedTags, b.Name_StrippedTags, System.StringComparison.OrdinalIgnoreCase));
        ScoreCollection.Read(Songs);
        File.WriteAllLines(SongListPath, Songs.ConvertAll(song => song.folderPath));
    }

    /// <summary>The song folders that the last scan found, kept in the data folder.</summary>
    public static string SongListPath => Path.Combine(Application.persistentDataPath, "songlist.txt");

    /// <summary>At start: the songs of the kept list (those still there), so they are known before any scan.</summary>
    public static void ReadSongList()
    {
        Songs.Clear();
        songPaths.Clear();
        if (!File.Exists(SongListPath)) return;
        foreach (string folder in File.ReadAllLines(SongListPath))
        {
            if (!File.Exists(Path.Combine(folder, "notes.chart"))) continue;
            songPaths.Add(folder);
            Songs.Add(SongEntry.Load(folder));
        }
        ScoreCollection.Read(Songs);
    }

    public static SongHash GetSongHash(SongEntry song) => song.checksum;

    public static SongHash[] GetSongHashes(int start, int count)
    {
        var hashes = new SongHash[count];
        for (int i = 0; i < count; i++)
            hashes[i] = Songs[start + i].checksum;
        return hashes;
    }

    public static void SetAllAvailableOnline(bool available)
    {
        foreach (SongEntry song in Songs)
            song.isAvailableOnline = available;
    }

    public static void ResetSelection()
    {
        Selected = null;
    }

    public static void SetAllowed(bool allowed)
    {
        Allowed = allowed;
    }

    public static void ClearSetlist()
    {
        Setlist.Clear();
    }
}
