using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

/// <summary>A song folder: its song.ini, the checksum of its chart and its scores.</summary>
public class SongEntry
{
    public string folderPath;
    public string Name = "";
    public string Artist = "";
    public float previewStart = -1f;
    public int startTime;
    public double Length;
    public bool isEnc;
    public SongEncData songEnc;
    public SongHash checksum;
    public bool isAvailableOnline;
    public readonly ScoreCollection scores = new ScoreCollection();

    public string checksumString => checksum.ToString();
    public string Name_StrippedTags => Regex.Replace(Name, "<[^>]*>", "");
    public string ChartPath => Path.Combine(folderPath, "notes.chart");

    public static SongEntry Load(string folder)
    {
        var song = new SongEntry { folderPath = folder };
        var ini = new INIParser();
        ini.Open(Path.Combine(folder, "song.ini"));
        const string section = "song";
        song.Name = ini.ReadValue(section, "name", Path.GetFileName(folder));
        song.Artist = ini.ReadValue(section, "artist", "");
        song.previewStart = ini.ReadValue(section, "preview_start_time", -1);
        song.startTime = ini.ReadValue(section, "video_start_time", 0);
        song.Length = ini.ReadValue(section, "song_length", 0) / 1000.0;
        song.checksum = SongHash.Of(File.ReadAllBytes(song.ChartPath));
        return song;
    }
}

/// <summary>The MD5 of a song's chart, by which players and the server name a song.</summary>
public class SongHash
{
    public byte[] Bytes = new byte[16];

    public static SongHash Of(byte[] data)
    {
        using (MD5 md5 = MD5.Create())
            return new SongHash { Bytes = md5.ComputeHash(data) };
    }

    public override bool Equals(object other) => other is SongHash hash && ((ReadOnlySpan<byte>)Bytes).SequenceEqual(hash.Bytes);
    public override int GetHashCode() => BitConverter.ToInt32(Bytes, 0);
    public override string ToString() => BitConverter.ToString(Bytes).Replace("-", "").ToLowerInvariant();
}

/// <summary>The stems of a packaged (encrypted) song.</summary>
public class SongEncData : IDisposable
{
    public AudioStream[] stemStreams = new AudioStream[0];

    public void Dispose()
    {
        foreach (AudioStream stream in stemStreams)
            stream.Dispose();
    }
}

public class ScoreEntry
{
    public int Score;
}

/// <summary>A song's high scores by score key, kept in the data folder's scores.ini: a section for each song's checksum,
/// a score under each key. The file is read with the songs.</summary>
public class ScoreCollection
{
    static string FilePath => Path.Combine(UnityEngine.Application.persistentDataPath, "scores.ini");

    readonly Dictionary<string, ScoreEntry> entries = new Dictionary<string, ScoreEntry>();
    INIParser file;
    string section;

    /// <summary>Reads the scores file for these songs.</summary>
    public static void Read(IEnumerable<SongEntry> songs)
    {
        var file = new INIParser();
        file.Open(FilePath);
        foreach (SongEntry song in songs)
        {
            song.scores.file = file;
            song.scores.section = song.checksumString;
            song.scores.entries.Clear();
        }
    }

    public ScoreEntry GetScoreEntry(string key)
    {
        if (!entries.TryGetValue(key, out ScoreEntry entry))
            entries[key] = entry = new ScoreEntry { Score = file == null ? 0 : file.ReadValue(section, key, 0) };
        return entry;
    }

    /// <summary>Keeps the score under the key, here and in the scores file, when it beats the entry.</summary>
    public void Keep(string key, int score)
    {
        ScoreEntry entry = GetScoreEntry(key);
        if (file == null || score <= entry.Score) return;
        entry.Score = score;
        var kept = new INIParser();
        kept.Open(FilePath);
        kept.WriteValue(section, key, score);
        kept.Close();
    }
}

/// <summary>Per-song settings: the chart's kind, and the song and speed a player asks the server for.</summary>
public class SongSettings : NetMessage
{
    public bool isMIDIChart;
    public bool forceFiveLane;
    public SongHash SongHash = new SongHash();
    public ushort SongSpeed = 100;
    public override ServerOpcode Opcode => ServerOpcode.SongSettings;

    public override void Serialize(LiteNetLib.Utils.NetDataWriter writer)
    {
        PutHash(writer, SongHash);
        writer.Put(SongSpeed);
    }

    public override void Deserialize(LiteNetLib.Utils.NetDataReader reader)
    {
        SongHash = GetHash(reader);
        SongSpeed = reader.GetUShort();
    }
}
