using System;

/// <summary>An audio file opened as a BASS stream.</summary>
public class AudioStream : IDisposable
{
    public readonly string Path;
    public int StemIndex = -1;
    public int Handle { get; private set; }

    public AudioStream(string path)
    {
        Path = path;
    }

    public void Open()
    {
        Handle = BassNative.CreateStream(Path, StreamFlags.Decode | StreamFlags.Float);
    }

    public void Dispose()
    {
        if (Handle != 0) BassNative.StreamFree(Handle);
        Handle = 0;
    }
}

public static class AudioStreamFactory
{
    public static AudioStream Create(string path) => new AudioStream(path);
}

/// <summary>The stems a song part plays on, as indices into BassAudioManager.StemNames; -1 for none.</summary>
public struct StreamRange
{
    public int Start;
    public int End;

    public static StreamRange Default => new StreamRange { Start = 0, End = 0 };
}
