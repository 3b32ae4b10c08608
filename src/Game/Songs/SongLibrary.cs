using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        Load(Directory.Exists(SongsFolder) ? Directory.GetFiles(SongsFolder, "notes.chart", SearchOption.AllDirectories) : new string[0]);
        Songs.Sort((a, b) => string.Compare(a.Name_StrippedTags, b.Name_StrippedTags, System.StringComparison.OrdinalIgnoreCase));
        File.WriteAllLines(SongListPath, Songs.ConvertAll(song => song.folderPath));
    }

    /// <summary>The song folders that the last scan found, kept in the data folder.</summary>
    public static string SongListPath => Path.Combine(Application.persistentDataPath, "songlist.txt");

    /// <summary>At start: the songs of the kept list (those still there), so they are known before any scan.</summary>
    public static void ReadSongList()
    {
        Load(File.Exists(SongListPath) ? File.ReadAllLines(SongListPath).Select(folder => Path.Combine(folder, "notes.chart")).Where(File.Exists) : new string[0]);
    }

    /// <summary>Loads the songs of these notes.chart files, with their high scores.</summary>
    static void Load(IEnumerable<string> charts)
    {
        Songs.Clear();
        songPaths.Clear();
        foreach (string chart in charts)
        {
            string folder = Path.GetDirectoryName(chart);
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
