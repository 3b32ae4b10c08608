/*
 * Drives song and sound-effect playback through the native BASS audio library from a single
 * persistent Unity component. InitializeBassDevice sets up the device and the per-stem arrays.
 * LoadSong or LoadPreview then opens each stem and adds it to one mixer, which is sometimes
 * wrapped in a tempo stream. Seeking, pausing, fading, volume and pitch calls all act on that
 * mixer or on its stems, using stem indices parallel to StemNames. ResetStreams must tear
 * everything down before the next load, and ShutdownAudio frees the device and plugins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using AOT;
using UnityEngine;

public class BassAudioManager : MonoBehaviour
{
    /// <summary>
    /// One slot per entry in StemNames, matched by index; a null slot means that stem is not
    /// loaded.
    /// </summary>
    private AudioStream[] stemStreams;
    /// <summary>
    /// Pitch-shift effect handle per stem slot, where 0 means no effect is attached.
    /// </summary>
    private int[] pitchFxHandles;
    /// <summary>
    /// Instrument (as int) whose pitch effect a stem slot carries, or -1 for none. It outlives the
    /// effect handles, so RestorePitchFx can re-add them after they have been removed.
    /// </summary>
    private int[] pitchedInstruments;

    [HideInInspector] public bool IsLoaded;
    private bool isPastEnd;
    public bool IsDeviceReady;
    [HideInInspector] public SongEntry CurrentSong;
    [HideInInspector] public bool IsPlaying;
    private bool isPaused;
    private bool isStopping;
    private bool hasMultipleStems;
    public bool ResumeOnFocus;
    /// <summary>
    /// Length in seconds of the longest loaded stem, tracked by LoadSong and LoadPreview;
    /// TotalLength is set equal to it.
    /// </summary>
    [HideInInspector] public double LongestLength;
    [HideInInspector] public double TotalLength;
    [HideInInspector] public float PlaybackVolume;
    public static BassAudioManager Instance;
    private int longestStreamHandle;
    private int mixerHandle;
    private int currentFftSize;
    private int currentOversampling;
    private bool pitchSuspended;
    private bool isEncrypted;
    private bool syncRegistered;
    private bool useTempoStream;
    /// <summary>
    /// Seconds added to the mixer's own position. SeekTo resets the mixer to byte 0 and stores the
    /// target here, so the mixer position counts only time played since the last seek.
    /// </summary>
    private double positionOffset;
    private int pitchFftSize = 2048;
    private int pitchOversampling = 32;
    /// <summary>
    /// GCHandle pointers for the slide sync context, keyed by mixer channel, so they can be freed
    /// in OnVolumeSlide or ResetStreams.
    /// </summary>
    private Dictionary<int, IntPtr> syncHandles = new Dictionary<int, IntPtr>();
    private List<int> pluginHandles = new List<int>();
    private PitchShiftParams pitchShiftParams = new PitchShiftParams();
    /// <summary>
    /// Kept in a static field so the delegate passed to native code stays reachable and is not
    /// collected while a sync is registered.
    /// </summary>
    private static readonly SyncProcedure volumeSlideProcedure = OnVolumeSlide;

    /// <summary>
    /// Stem file names, whose positions define the stem indices used throughout; GetStemRange and
    /// the StemVolumes options depend on this order.
    /// </summary>
    public static string[] StemNames = new string[]
    {
        "guitar",
        "bass",
        "rhythm",
        "vocals",
        "vocals_1",
        "vocals_2",
        "drums",
        "drums_1",
        "drums_2",
        "drums_3",
        "drums_4",
        "keys",
        "song",
        "crowd"
    };

    public static string[] AudioExtensions = new[] { ".ogg", ".mp3", ".wav", ".opus" };

    private static string[] pluginFileNames = new[] { "bassopus" };

    public bool HasMultipleStems
    {
        get => hasMultipleStems;
        private set => hasMultipleStems = value;
    }

    /// <summary>
    /// Only the first instance becomes the singleton and initializes BASS; a later duplicate
    /// removes its own component and does nothing else.
    /// </summary>
    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(this);
            return;
        }

        Instance = this;
        InitializeBass();
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Re-attaches pitch effects for every slot still remembered in pitchedInstruments, grouped by
    /// the instrument it recorded. AddPitchFx skips stems that are not currently playing.
    /// </summary>
    public void RestorePitchFx()
    {
        for (int i = 0; i < pitchedInstruments.Length; i++)
        {
            if (pitchedInstruments[i] != -1)
            {
                AddPitchFx((ChartData.Instrument)pitchedInstruments[i]);
            }
        }
    }

    /// <summary>
    /// Maps the latency option 0, 1 or 2 to playback buffer and update period values, from lowest
    /// to highest latency; any other value leaves the settings unchanged.
    /// </summary>
    public void ApplyUpdatePeriod()
    {
        switch (GameOptions.AudioLatency.CurrentValue)
        {
            case 0:
                BassNative.SetPlaybackBufferLength(30);
                BassNative.SetUpdatePeriod(5);
                break;
            case 1:
                BassNative.SetPlaybackBufferLength(150);
                BassNative.SetUpdatePeriod(20);
                break;
            case 2:
                BassNative.SetPlaybackBufferLength(250);
                BassNative.SetUpdatePeriod(25);
                break;
        }
    }

    /// <summary>
    /// Sets the device buffer and period for the same latency option. InitializeBassDevice calls
    /// this before Init, so the device opens with these values.
    /// </summary>
    public void ApplyBufferSize()
    {
        switch (GameOptions.AudioLatency.CurrentValue)
        {
            case 0:
                BassNative.SetDeviceBufferLength(10);
                BassNative.Configure(ConfigOption.DevicePeriod, 5);
                break;
            case 1:
                BassNative.SetDeviceBufferLength(20);
                BassNative.Configure(ConfigOption.DevicePeriod, 20);
                break;
            case 2:
                BassNative.SetDeviceBufferLength(50);
                BassNative.Configure(ConfigOption.DevicePeriod, 25);
                break;
        }
    }

    /// <summary>
    /// Applies a whammy amount, in semitones, to every pitch effect in the instrument's stem range.
    /// The factor is 2^(-whammy/12): for example, whammy 1 gives about 0.944, which is one semitone
    /// down, and 0 gives 1, which means no shift. It returns early when the shift is already 1 and
    /// whammy is 0, when pitch is suspended, or when the first stem of the range is missing or not
    /// playing.
    /// </summary>
    public void SetInstrumentPitch(ChartData.Instrument instrument, float whammy)
    {
        if (pitchShiftParams.PitchShift == 1f && whammy == 0f) return;

        var range = GetStemRange(instrument);
        // -1 and 99 mark instruments with no stem range; 99 comes from Instrument.None.
        if (range.Start == -1 || range.Start == 99) return;

        if (stemStreams[range.Start] == null) return;

        if (pitchSuspended) return;

        if (BassNative.ChannelIsActive(stemStreams[range.Start].Handle) != PlaybackState.Playing) return;

        if (whammy == 0f) whammy = 1f;
        else whammy = Mathf.Pow(2f, -whammy / 12f);

        while (range.Start <= range.End)
        {
            int fxHandle = pitchFxHandles[range.Start];
            if (fxHandle != 0)
            {
                pitchShiftParams.PitchShift = whammy;
                if (!BassNative.FXSetParameters(fxHandle, pitchShiftParams))
                {
                    Debug.Log($"Bass FxSetParameters pitchshift error: {BassNative.GetLastError()}");
                }
            }
            range.Start++;
        }
    }

    /// <summary>
    /// Attaches a pitch effect to each loaded stem in the instrument's range, resets it to no shift
    /// and records the instrument. UpdateTempoState(0f) runs first so the FFT parameters are filled
    /// in before they are sent to the effect.
    /// </summary>
    public void AddPitchFx(ChartData.Instrument instrument)
    {
        UpdateTempoState(0f);
        var range = GetStemRange(instrument);

        if (range.Start == -1 || range.Start == 99) return;

        if (stemStreams[range.Start] == null) return;

        if (BassNative.ChannelIsActive(stemStreams[range.Start].Handle) != PlaybackState.Playing) return;

        while (range.Start <= range.End)
        {
            int audioHandle = stemStreams[range.Start]?.Handle ?? 0;

            if (audioHandle != 0)
            {
                // A slot that already has an effect keeps its handle, so repeated calls do not
                // stack effects.
                if (pitchFxHandles[range.Start] == 0)
                    pitchFxHandles[range.Start] = BassNative.ChannelSetFX(audioHandle, FxFlags.PitchShift, 1);

                int fxHandle = pitchFxHandles[range.Start];

                if (fxHandle == 0)
                {
                    Debug.Log($"Bass SetFx pitchshift error: {BassNative.GetLastError()}");
                }

                pitchShiftParams.PitchShift = 1f;
                if (!BassNative.FXSetParameters(fxHandle, pitchShiftParams))
                {
                    Debug.Log($"Bass FxSetParameters pitchshift error: {BassNative.GetLastError()}");
                }

                pitchedInstruments[range.Start] = (int)instrument;
                // Moves the stem to the byte length of one FFT window. With size 2048 at 48000 Hz
                // that is about 0.043 s of audio.
                BassMixNative.ChannelSetPosition(audioHandle, GetFftWindowBytes(audioHandle), PlayFlags.Bytes);
            }

            range.Start++;
        }
    }

    /// <summary>
    /// Loads every plugin in pluginFileNames from the plugin folder and keeps the handles for
    /// ShutdownAudio, then opens the configured output device.
    /// </summary>
    public void InitializeBass()
    {
        string pluginFolderPath = ColorConverter.GetPluginDirectory();
        foreach (var file in pluginFileNames)
        {
            int plugin = BassNative.PluginLoad(Path.Combine(pluginFolderPath, file));
            pluginHandles.Add(plugin);
        }

        InitializeBassDevice((AudioDevice)GameOptions.OutputDevice.CurrentValue);
    }

    /// <summary>
    /// Configures BASS, opens the device at 48000 Hz and allocates the per-stem arrays. The arrays
    /// are allocated even when Init fails; in that case IsDeviceReady stays false.
    /// </summary>
    public void InitializeBassDevice(AudioDevice device = AudioDevice.Default)
    {
        Debug.Log($"Bass: {BassNative.GetVersion()} BassFx: {BassFxNative.GetVersion()} BassMix: {BassMixNative.GetVersion()}");

        BassNative.Configure(ConfigOption.DefaultDevice, true);
        BassNative.Configure(ConfigOption.FloatDsp, true);
        BassNative.Configure(ConfigOption.AsyncFileBuffer, 10000000);
        BassNative.Configure(ConfigOption.UpdateThreads, 2);

        ApplyBufferSize();

        Debug.Log(GetAudioDriver(GameOptions.AudioDriver.CurrentValue));

        if (!BassNative.Init(
                (int)device,
                48000,
                InitFlags.Latency | (InitFlags)GetAudioDriver(GameOptions.AudioDriver.CurrentValue),
                IntPtr.Zero,
                IntPtr.Zero))
        {
            Debug.Log(BassNative.GetLastError());
        }
        else
        {
            IsDeviceReady = true;
        }

        ApplyUpdatePeriod();

        pitchFxHandles = new int[StemNames.Length];
        pitchedInstruments = new int[StemNames.Length];

        // Starts every slot at -1, meaning no instrument has a pitch effect.
        for (int i = 0; i < pitchedInstruments.Length; i++)
        {
            pitchedInstruments[i] = -1;
        }

        stemStreams = new AudioStream[StemNames.Length];

        SfxManager.Initialize();
        ApplySampleVolume();
        SetGlobalVolume(-1);
    }

    /// <summary>
    /// Fully tears down and re-creates the device, plugins and sound effects, dropping any loaded
    /// song.
    /// </summary>
    public void ReloadStems()
    {
        ShutdownAudio();
        InitializeBass();
    }

    /// <summary>
    /// Order matters here: streams and samples are freed before the plugins and the device they
    /// belong to.
    /// </summary>
    public void ShutdownAudio()
    {
        SfxManager.Unload();
        ResetStreams();

        foreach (int plugin in pluginHandles)
        {
            BassNative.PluginFree(plugin);
        }

        BassNative.Free();
        IsDeviceReady = false;
    }

    public void ResetSong()
    {
        ResetStreams();
    }

    /// <summary>
    /// Sets the global stream volume to master times the given percentage, with -1 meaning 100. For
    /// example, a master of 80 with -1 gives 8000.
    /// </summary>
    public void SetGlobalVolume(int volume = -1)
    {
        BassNative.Configure(ConfigOption.StreamVolume,
            GameOptions.MasterVolume.CurrentValue * (volume != -1 ? volume : 100));
    }

    /// <summary>
    /// Scales a 0–1 volume by the master volume percentage.
    /// </summary>
    public float ScaleByVolume(float volume)
    {
        return GameOptions.MasterVolume.GetFloatPercent * volume;
    }

    private void ApplySampleVolume()
    {
        BassNative.Configure(ConfigOption.SampleVolume, 10000);
    }

    /// <summary>
    /// Sets each loaded stem's volume, either from its own StemVolumes option (when -1) or from
    /// volume/100. Encrypted songs never go below 0.325. Does nothing until a song is loaded.
    /// </summary>
    public void SetStemVolumes(int volume = -1)
    {
        if (!IsLoaded) return;

        for (int i = 0; i < stemStreams.Length; i++)
        {
            if (stemStreams[i] == null) continue;

            float attribute = volume == -1
                ? GameOptions.StemVolumes[i].GetFloatPercent
                : volume / 100f;

            if (GlobalVariables.Instance.CurrentSong.isEnc && attribute < 0.325f)
                attribute = 0.325f;

            BassNative.ChannelSetAttribute(stemStreams[i].Handle, ChannelAttribute.Volume, attribute);
        }
    }

    /// <summary>
    /// Used for miss muting: only acts when several stems are loaded and MuteOnMiss is on. The
    /// missVolume argument -1 means the MissVolume option.
    /// </summary>
    public void SetStemVolume(int stemIndex, bool fullVolume, float missVolume = -1f)
    {
        if (!HasMultipleStems || !GameOptions.MuteOnMiss) return;

        if (stemIndex == -1 || stemIndex == 99) return;

        if (stemStreams[stemIndex] == null) return;

        int audioHandle = stemStreams[stemIndex].Handle;
        missVolume = missVolume == -1f ? GameOptions.MissVolume.GetFloatPercent : missVolume;

        float stemVolume = GameOptions.StemVolumes[stemIndex].GetFloatPercent;
        // The full volume is raised to at least the miss volume, so hitting is never quieter than
        // missing. For example, a stem at 0.2 with a miss volume of 0.3 plays at 0.3 either way.
        if (stemVolume < missVolume) stemVolume = missVolume;

        float volume = fullVolume ? stemVolume : missVolume;
        if (GlobalVariables.Instance.CurrentSong.isEnc && volume < 0.325f)
            volume = 0.325f;

        if (audioHandle != 0)
        {
            BassNative.ChannelSetAttribute(audioHandle, ChannelAttribute.Volume, volume);
        }
    }

    /// <summary>
    /// Applies hit or miss volume to every stem of the instrument. A miss also sends whammy 0,
    /// which resets the instrument's pitch shift. The 99 range from None passes the check here, but
    /// SetStemVolume ignores it.
    /// </summary>
    public void SetInstrumentLevel(ChartData.Instrument instrument, bool fullVolume, float missVolume = -1f)
    {
        if (!HasMultipleStems || !GameOptions.MuteOnMiss) return;

        var range = GetStemRange(instrument);

        if (range.Start == -1) return;

        while (range.Start <= range.End)
        {
            SetStemVolume(range.Start, fullVolume, missVolume);
            range.Start++;
        }

        if (!fullVolume)
        {
            Instance.SetInstrumentPitch(instrument, 0f);
        }
    }

    /// <summary>
    /// Counts the stems in the instrument's range that are loaded with a nonzero handle;
    /// instruments with no range give 0.
    /// </summary>
    public int CountActiveStems(ChartData.Instrument instrument)
    {
        var range = GetStemRange(instrument);

        if (range.Start == -1 || range.Start == 99) return 0;

        int count = 0;
        for (int i = range.Start; i <= range.End; i++)
        {
            if (stemStreams[i] != null && stemStreams[i].Handle != 0)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Maps an instrument to an inclusive range of stem indices in StemNames. Vocals span 3–5 and
    /// drums 6–10, None gives 99, and the guitar variants keep StreamRange.Default.
    /// </summary>
    private static StreamRange GetStemRange(ChartData.Instrument instrument)
    {
        StreamRange result = StreamRange.Default;
        switch (instrument)
        {
            case ChartData.Instrument.Bass:
            case ChartData.Instrument.GHLBass:
                result.Start = result.End = 1;
                break;
            case ChartData.Instrument.Rhythm:
            case ChartData.Instrument.GHLRhythm:
                result.Start = result.End = 2;
                break;
            case ChartData.Instrument.Vocals:
                result.Start = 3;
                result.End = 5;
                break;
            case ChartData.Instrument.Drums:
            case ChartData.Instrument.ProDrums:
                result.Start = 6;
                result.End = 10;
                break;
            case ChartData.Instrument.Keys:
                result.Start = result.End = 11;
                break;
            case ChartData.Instrument.Crowd:
                result.Start = result.End = 13;
                break;
            case ChartData.Instrument.None:
                result.Start = result.End = 99;
                break;
            case ChartData.Instrument.Guitar:
            case ChartData.Instrument.GuitarCoop:
            case ChartData.Instrument.GHLGuitarCoop:
                break;
        }

        return result;
    }

    /// <summary>
    /// Returns a drums stem index from 6 to 10 based on the number of drum stems and which flag is
    /// set. One stem, an unknown count, or no matching flag with four stems all fall back to 6.
    /// </summary>
    public static int GetLaneIndexModern(int stemCount, bool isThird, bool isFourth, bool isFirst, bool isSecond)
    {
        switch (stemCount)
        {
            case 1:
                return 6;
            case 2:
                if (isFirst) return 7;
                return 8;
            case 3:
                if (isFirst) return 7;
                if (isSecond) return 8;
                return 9;
            case 4:
                if (isFirst) return 7;
                if (isSecond) return 8;
                if (isThird) return 9;
                if (isFourth) return 10;
                return 6;
            default:
                return 6;
        }
    }

    /// <summary>
    /// Selections other than 1 fall back to WASAPI.
    /// </summary>
    public static AudioDriver GetAudioDriver(int driverSelection)
    {
        switch (driverSelection)
        {
            case 0:
                return AudioDriver.WASAPI;
            case 1:
                return AudioDriver.DirectSound;
            default:
                return AudioDriver.WASAPI;
        }
    }

    /// <summary>
    /// Changes the tempo on the mixer handle, then lets UpdateTempoState suspend or restore pitch
    /// effects for the new tempo.
    /// </summary>
    public void SetMixerTempo(float tempo)
    {
        BassNative.ChannelSetAttribute(mixerHandle, ChannelAttribute.Tempo, tempo);
        UpdateTempoState(tempo);
    }

    /// <summary>
    /// In practice mode, a nonzero tempo removes the pitch effects but keeps pitchedInstruments,
    /// and sets pitchSuspended. A later tempo of 0 clears the flag and re-adds them. The FFT
    /// parameters are copied into pitchShiftParams only when the size differs, which is true on the
    /// first call because currentFftSize starts at 0.
    /// </summary>
    private void UpdateTempoState(float tempo)
    {
        if (GlobalVariables.Instance.IsPracticeMode && tempo != 0f)
        {
            RemovePitchFx(false);
            pitchSuspended = true;
            return;
        }

        if (GlobalVariables.Instance.IsPracticeMode && tempo == 0f && pitchSuspended)
        {
            pitchSuspended = false;
            RestorePitchFx();
        }

        int fftSize = pitchFftSize;
        int oversampling = pitchOversampling;
        if (currentFftSize != fftSize)
        {
            currentFftSize = fftSize;
            currentOversampling = oversampling;
            pitchShiftParams.FftSize = currentFftSize;
            pitchShiftParams.Oversampling = currentOversampling;
            pitchShiftParams.Channel = FxPriority.All;
        }
    }

    /// <summary>
    /// Removes every attached pitch effect. With resetInstruments, it also forgets which
    /// instruments had one, so RestorePitchFx will not bring them back.
    /// </summary>
    private void RemovePitchFx(bool resetInstruments = false)
    {
        for (int i = 0; i < pitchFxHandles.Length; i++)
        {
            if (pitchFxHandles[i] != 0)
            {
                RemovePitchFxAt(stemStreams[i].Handle, i);
                if (resetInstruments)
                {
                    pitchedInstruments[i] = -1;
                }
            }
        }
    }

    /// <summary>
    /// After removing the effect, it puts the stem back at the current playback position,
    /// cancelling the one-window offset that was added for pitched stems.
    /// </summary>
    private void RemovePitchFxAt(int channel, int stemIndex)
    {
        BassNative.ChannelRemoveFX(channel, pitchFxHandles[stemIndex]);
        BassMixNative.ChannelSetPosition(channel,
            BassNative.ChannelSeconds2Bytes(channel, GetPlaybackPosition()), PlayFlags.Bytes);
        pitchFxHandles[stemIndex] = 0;
    }

    /// <summary>
    /// Converts one FFT window from samples to seconds (size divided by the channel's frequency)
    /// and then to bytes. It returns 0 bytes until UpdateTempoState has set currentFftSize.
    /// </summary>
    public long GetFftWindowBytes(int channel)
    {
        return BassNative.ChannelSeconds2Bytes(channel,
            (double)currentFftSize / BassNative.ChannelGetInfo(channel).GetFrequency());
    }

    public long GetFftBufferBytes(int channel)
    {
        return BassNative.ChannelSeconds2Bytes(channel,
            (double)currentFftSize / BassNative.ChannelGetInfo(channel).GetFrequency());
    }

    /// <summary>
    /// When the mixer is wrapped in a tempo stream, stems must be added to the underlying mixer,
    /// which the tempo stream reports as its source.
    /// </summary>
    private int GetMixerSource()
    {
        if (!useTempoStream) return mixerHandle;

        return BassFxNative.TempoGetSource(mixerHandle);
    }

    private int CreateTempoStream(int mixer, float tempo)
    {
        // FxFreeSource makes freeing the tempo stream free the mixer under it too, so
        // FreeStream(mixerHandle) releases both.
        int tempoStream = BassFxNative.TempoCreate(mixer, StreamFlags.FxFreeSource);
        BassNative.ChannelSetAttribute(tempoStream, ChannelAttribute.Tempo, tempo);
        BassNative.ChannelSetAttribute(tempoStream, ChannelAttribute.TempoPreventClick, 1f);
        return tempoStream;
    }

    /// <summary>
    /// int.MinValue means no tempo, giving a plain playable mixer. Any other value creates a
    /// decode-only mixer wrapped in a tempo stream set to that value. For example, a SongSpeed of
    /// 120 gives 20.
    /// </summary>
    private void CreateMixer(int tempo = int.MinValue)
    {
        mixerHandle = tempo != int.MinValue
            ? CreateTempoStream(BassMixNative.CreateMixerStream(48000, 2, StreamFlags.Decode | StreamFlags.Float), tempo)
            : BassMixNative.CreateMixerStream(48000, 2, StreamFlags.Float);

        BassNative.ChannelSetAttribute(mixerHandle, ChannelAttribute.MixerThreads, 2f);
    }

    private void FreeStream(int channel)
    {
        BassNative.StreamFree(channel);
    }

    private static double GetStreamLength(int channel)
    {
        long length = BassNative.ChannelGetLength(channel, PlayFlags.Bytes);
        return BassNative.ChannelBytes2Seconds(channel, length);
    }

    /// <summary>
    /// Returns the mixer's bytes converted to seconds plus positionOffset. For example, after
    /// seeking to 30 s and playing 2 s, it returns 32. Returns 0 when nothing is loaded.
    /// </summary>
    public double GetPlaybackPosition()
    {
        if (IsLoaded)
        {
            long position = BassNative.ChannelGetPosition(mixerHandle, PlayFlags.Bytes);
            return BassNative.ChannelBytes2Seconds(mixerHandle, position) + positionOffset;
        }

        return 0d;
    }

    /// <summary>
    /// If playing, SavePausePosition pauses first and calls back into SeekTo once with isPaused
    /// set. Targets past TotalLength only set isPastEnd, which blocks pause and resume. Otherwise
    /// each stem is moved to the target, and stems shorter than the target are left where they are.
    /// </summary>
    public void SeekTo(float seconds)
    {
        if (!IsLoaded) return;

        if (!isPaused)
        {
            SavePausePosition();
        }
        else
        {
            BassNative.ChannelSetPosition(mixerHandle, 0L, PlayFlags.Bytes);
        }

        if (seconds < 0f) seconds = 0f;

        if (seconds > TotalLength)
        {
            isPastEnd = true;
            return;
        }

        isPastEnd = false;
        positionOffset = seconds;

        for (int i = 0; i < stemStreams.Length; i++)
        {
            if (stemStreams[i] == null) continue;

            long length = BassNative.ChannelGetLength(stemStreams[i].Handle, PlayFlags.Bytes);
            long position = BassNative.ChannelSeconds2Bytes(stemStreams[i].Handle, seconds);

            if (position < length)
            {
                // Pitched stems are positioned one FFT window later, matching the offset
                // AddPitchFx applies.
                if (pitchedInstruments[i] != -1 && !pitchSuspended)
                {
                    position += GetFftWindowBytes(stemStreams[i].Handle);
                }

                BassMixNative.ChannelSetPosition(stemStreams[i].Handle, position, PlayFlags.Bytes);
            }
        }
    }

    /// <summary>
    /// The position is read before the mixer is paused and reset to 0; the following SeekTo then
    /// stores it as the offset and realigns every stem to it.
    /// </summary>
    public void SavePausePosition()
    {
        if (!IsLoaded || isPaused) return;

        positionOffset = GetPlaybackPosition();
        BassNative.ChannelPause(mixerHandle);
        BassNative.ChannelSetPosition(mixerHandle, 0L, PlayFlags.Bytes);
        isPaused = true;
        IsPlaying = false;
        SeekTo((float)positionOffset);
    }

    /// <summary>
    /// Besides pausing, this sets isStopping, so FadeOutStems does nothing until ResumeStems clears
    /// it.
    /// </summary>
    public void PauseStems(bool applyVolumes = true)
    {
        if (!IsLoaded || isPastEnd) return;

        if (applyVolumes)
        {
            SetGlobalVolume(-1);
            SetStemVolumes(-1);
        }

        BassNative.ChannelPause(mixerHandle);

        IsPlaying = false;
        isStopping = true;
        isPaused = true;
    }

    public void ResumeStems(bool applyVolumes = true)
    {
        if (!IsLoaded || isPastEnd) return;

        if (applyVolumes)
        {
            SetGlobalVolume(-1);
            SetStemVolumes(-1);
        }

        BassNative.ChannelPlay(mixerHandle, true);

        IsPlaying = true;
        isStopping = false;
        isPaused = false;
    }

    /// <summary>
    /// Starts the mixer silent and slides it up to the preview volume over 2000 ms while playback
    /// resumes. It also enables resuming when the window regains focus.
    /// </summary>
    public void FadeInStems()
    {
        if (!IsLoaded) return;

        BassNative.ChannelSetAttribute(mixerHandle, ChannelAttribute.Volume, 0f);
        BassNative.ChannelSlideAttribute(mixerHandle, ChannelAttribute.Volume,
            GameOptions.PreviewVolume.GetFloatPercent, 2000, false);
        ResumeStems(true);
        ResumeOnFocus = true;
    }

    /// <summary>
    /// Fades out, and OnStopped clears IsPlaying once the slide has reached silence.
    /// </summary>
    public void StopWithCallback()
    {
        if (!IsPlaying) return;

        FadeOutStems(new ChannelEndHandler(OnStopped));
    }

    public void StopPlayback()
    {
        if (!IsPlaying) return;

        FadeOutStems(new ChannelEndHandler(OnStopped));
    }

    private void OnStopped(int handle, int channel)
    {
        IsPlaying = false;
    }

    /// <summary>
    /// Registers a slide sync at most once per active registration, passing a GCHandle to a
    /// SyncContext as native user data. The handle is freed at once if registration fails,
    /// otherwise in OnVolumeSlide or ResetStreams. The endCallback is captured only when
    /// registration happens. The volume then slides to 0 over 1000 ms.
    /// </summary>
    public void FadeOutStems(ChannelEndHandler endCallback = null)
    {
        if (!IsLoaded || !IsPlaying || isStopping) return;

        if (!syncRegistered)
        {
            GCHandle contextHandle = GCHandle.Alloc(new SyncContext
            {
                Manager = this,
                EndCallback = endCallback
            });

            if (BassNative.ChannelSetSync(mixerHandle, SyncType.Slide, 0L, volumeSlideProcedure,
                    GCHandle.ToIntPtr(contextHandle)) != 0)
            {
                syncHandles.Add(mixerHandle, GCHandle.ToIntPtr(contextHandle));
                syncRegistered = true;
            }
            else
            {
                contextHandle.Free();
            }
        }

        BassNative.ChannelSlideAttribute(mixerHandle, ChannelAttribute.Volume, 0f, 1000, false);
        isStopping = true;
    }

    /// <summary>
    /// Runs on BASS's thread. The attribute lets native code call this static method under AOT,
    /// which is why the context arrives through the user pointer. It acts only when data has flag 2
    /// set and the volume has reached 0: it clears the playback flags, invokes the callback, and
    /// removes the sync and its GCHandle.
    /// </summary>
    [MonoPInvokeCallback(typeof(SyncProcedure))]
    private static void OnVolumeSlide(int handle, int channel, int data, IntPtr user)
    {
        GCHandle contextHandle = GCHandle.FromIntPtr(user);
        SyncContext context = (SyncContext)contextHandle.Target;

        BassNative.ChannelGetAttribute(channel, ChannelAttribute.Volume, out float volume);

        if ((data & 2) == 2 && volume == 0f)
        {
            context.Manager.isStopping = false;
            context.Manager.IsPlaying = false;
            context.EndCallback?.Invoke(handle, channel);
            BassNative.ChannelRemoveSync(channel, handle);
            context.Manager.syncHandles.Remove(channel);
            contextHandle.Free();
            context.Manager.syncRegistered = false;
        }
    }

    /// <summary>
    /// Only acts when both focus options are on and a preview has enabled ResumeOnFocus. Regaining
    /// focus resumes without reapplying volumes; losing focus saves and pauses.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (GameOptions.FocusPauseEnabled && GameOptions.AutoResumeOnFocus && ResumeOnFocus)
        {
            if (hasFocus)
            {
                ResumeStems(false);
                return;
            }

            SavePausePosition();
        }
    }

    /// <summary>
    /// Releases BASS, then disposes every song's encoded stream data before forcing a collection.
    /// </summary>
    private void OnApplicationQuit()
    {
        ShutdownAudio();

        if (SongLibrary.Songs != null)
        {
            foreach (SongEntry songEntry in SongLibrary.Songs)
            {
                songEntry.songEnc?.Dispose();
                songEntry.songEnc = null;
            }
        }

        GC.Collect();
    }

    /// <summary>
    /// Plays at the menu effect volume with variant 0, the same as PlayMenuSound.
    /// </summary>
    public void PlaySound(SoundEffectType effect)
    {
        PlaySound(effect, 0, GameOptions.MenuSfxVolume.GetFloatPercent);
    }

    public void PlayMenuSound(SoundEffectType effect)
    {
        PlaySound(effect, 0, GameOptions.MenuSfxVolume.GetFloatPercent);
    }

    public void PlaySoundEffect(SoundEffectType effect, short variant = 0)
    {
        PlaySound(effect, variant, GameOptions.SfxVolume.GetFloatPercent);
    }

    public void PlayFeedbackSound(SoundEffectType effect, short variant = 0)
    {
        PlaySound(effect, variant, GameOptions.SfxVolume.GetFloatPercent);
    }

    /// <summary>
    /// Uses a fresh channel of the effect's sample, with volume equal to the effect's own volume
    /// times the given volume times the master percentage. For example, 0.8 × 0.5 × 0.5 gives 0.2.
    /// Effects without a loaded sample are skipped.
    /// </summary>
    private void PlaySound(SoundEffectType effect, short variant = 0, float volume = 100f)
    {
        SoundEffect sound = SfxManager.GetEffect(effect, variant);
        int sample = sound.Handle;

        if (sample == 0) return;

        int channel = BassNative.SampleGetChannel(sample, false);
        BassNative.ChannelSetAttribute(channel, ChannelAttribute.Volume, ScaleByVolume(sound.Volume * volume));
        BassNative.ChannelPlay(channel, false);
    }

    /// <summary>
    /// Reads the current device info and returns its index; GetOutputDeviceIndex does the same.
    /// </summary>
    public int GetActiveDeviceIndex()
    {
        DeviceInfo info = default;
        BassNative.GetDeviceInfo(ref info);
        return info.GetIndex();
    }

    public int GetOutputDeviceIndex()
    {
        DeviceInfo info = default;
        BassNative.GetDeviceInfo(ref info);
        return info.GetIndex();
    }

    public string GetErrorString(int errorCode)
    {
        ErrorInfo info = default;
        BassNative.GetErrorInfo(errorCode, ref info);
        return info.GetMessage();
    }

    /// <summary>
    /// Frees song streams.
    /// </summary>
    private void ResetStreams()
    {
        // Does nothing when no song is loaded, so it is safe to call before every load.
        if (!IsLoaded) return;

        IsLoaded = false;
        ResumeOnFocus = false;
        IsPlaying = false;
        isPaused = false;
        isPastEnd = false;
        isStopping = false;
        isEncrypted = false;
        syncRegistered = false;
        positionOffset = 0d;
        TotalLength = LongestLength = longestStreamHandle = 0;

        // Pitch effects are removed while the stem handles are still valid. Because IsLoaded is
        // already false, RemovePitchFxAt repositions the stems to 0.
        FreeStream(mixerHandle);
        RemovePitchFx(true);

        for (var i = 0; i < stemStreams.Length; i++)
        {
            if (stemStreams[i] == null) continue;

            BassNative.ChannelStop(stemStreams[i].Handle);
            if (syncHandles.TryGetValue(mixerHandle, out var address))
            {
                GCHandle.FromIntPtr(address).Free();
                syncHandles.Remove(mixerHandle);
            }

            stemStreams[i].Dispose();
            stemStreams[i] = null;
        }
    }

    /// <summary>
    /// Uses a "preview" audio file in the song folder if there is one, loaded into stem slot 0 and
    /// started at 0 s. Otherwise it loads the full song without the crowd stem (None maps to 99,
    /// which excludes nothing) and starts at the preview time. Then it seeks and fades in.
    /// </summary>
    public void LoadPreview(SongEntry song)
    {
        ResetStreams();

        string previewFile = ColorConverter.FindFile(Path.Combine(song.folderPath, "preview"), AudioExtensions, -1);
        syncRegistered = false;
        float startTime;

        if (previewFile == null)
        {
            LoadSong(song, !GameOptions.SongSpeed.IsPresetValue, ChartData.Instrument.Crowd, ChartData.Instrument.None);

            // previewStart is in milliseconds, with -1 meaning unset, which defaults to 20 s. For
            // example, 45000 becomes 45 s, and any song shorter than 20 s starts at 0.
            startTime = song.previewStart;
            if (startTime == -1f)
            {
                startTime = 20f;
            }
            else
            {
                startTime /= 1000f;
            }

            if (LongestLength < 20d)
            {
                startTime = 0f;
            }
        }
        else
        {
            CreateMixer(GameOptions.SongSpeed.CurrentValue - 100);
            useTempoStream = true;

            stemStreams[0] = AudioStreamFactory.Create(previewFile);
            stemStreams[0].Open();

            // If the preview fails to open, the mixer is freed and IsLoaded stays false, so later
            // playback calls do nothing.
            if (stemStreams[0].Handle == 0)
            {
                stemStreams[0].Dispose();
                stemStreams[0] = null;
                FreeStream(mixerHandle);
                return;
            }

            BassMixNative.MixerAddChannel(GetMixerSource(), stemStreams[0].Handle, StreamFlags.Default);
            longestStreamHandle = stemStreams[0].Handle;
            startTime = 0f;
            TotalLength = LongestLength = GetStreamLength(stemStreams[0].Handle);
        }

        IsLoaded = true;
        isPastEnd = false;
        SeekTo(startTime);
        FadeInStems();
    }

    /// <summary>
    /// Loads every stem except those in the two skipped instrument ranges and adds each to the
    /// mixer, tracking the longest one. Encrypted songs take already-built streams from
    /// song.songEnc by StemIndex. Other songs look for files named after StemNames with any of
    /// AudioExtensions. An unencrypted song with a missing folder returns with nothing loaded and
    /// no mixer.
    /// </summary>
    public void LoadSong(SongEntry song, bool useTempo, ChartData.Instrument skipInstrument = ChartData.Instrument.None,
        ChartData.Instrument skipSecondInstrument = ChartData.Instrument.None)
    {
        ResetStreams();
        isEncrypted = song.isEnc;

        if (!isEncrypted && !Directory.Exists(song.folderPath))
        {
            return;
        }

        int numStemsLoaded = 0;
        HasMultipleStems = false;
        isPastEnd = false;
        useTempoStream = useTempo;

        var primaryRange = GetStemRange(skipInstrument);
        var secondaryRange = GetStemRange(skipSecondInstrument);

        CreateMixer(useTempoStream ? GameOptions.SongSpeed.CurrentValue - 100 : int.MinValue);

        for (var i = 0; i < stemStreams.Length; i++)
        {
            if (i >= primaryRange.Start && i <= primaryRange.End) continue;
            if (i >= secondaryRange.Start && i <= secondaryRange.End) continue;

            double streamLength;

            if (isEncrypted)
            {
                foreach (AudioStream encodedStream in song.songEnc.stemStreams)
                {
                    if (encodedStream.StemIndex != i) continue;

                    encodedStream.Open();
                    if (encodedStream.Handle != 0)
                    {
                        stemStreams[i] = encodedStream;
                    }
                }
            }
            else
            {
                string stemFile = ColorConverter.FindFile(Path.Combine(song.folderPath, StemNames[i]), AudioExtensions, -1);

                if (stemFile == null) continue;

                stemStreams[i] = AudioStreamFactory.Create(stemFile);

                if (stemStreams[i] == null) continue;

                stemStreams[i].Open();

                if (stemStreams[i].Handle == 0)
                {
                    stemStreams[i].Dispose();
                    stemStreams[i] = null;
                    continue;
                }
            }

            if (stemStreams[i] == null) continue;

            // The last stem index (crowd) is not counted toward numStemsLoaded, so crowd audio
            // alone never makes a song multi-stem.
            if (i < StemNames.Length - 1)
            {
                numStemsLoaded++;
            }

            streamLength = GetStreamLength(stemStreams[i].Handle);

            if (streamLength > LongestLength)
            {
                longestStreamHandle = stemStreams[i].Handle;
                LongestLength = streamLength;
            }

            BassMixNative.MixerAddChannel(GetMixerSource(), stemStreams[i].Handle, StreamFlags.Default);
        }

        // With no bass stem, the rhythm stream moves into the bass slot, so controls for bass act
        // on rhythm audio and slot 2 is left empty.
        if (stemStreams[1] == null)
        {
            stemStreams[1] = stemStreams[2];
            stemStreams[2] = null;
        }

        if (numStemsLoaded > 1)
        {
            HasMultipleStems = true;
        }

        IsLoaded = true;
        TotalLength = LongestLength;
    }

    /// <summary>
    /// Carries the manager and callback through the native user pointer to the static
    /// OnVolumeSlide.
    /// </summary>
    private class SyncContext
    {
        public BassAudioManager Manager;
        public ChannelEndHandler EndCallback;
    }

    /// <summary>
    /// The value is OR'd into the BASS init flags by InitializeBassDevice.
    /// </summary>
    public enum AudioDriver : int
    {
        WASAPI = 0,
        DirectSound = 262144,
    }

    public delegate void ChannelEndHandler(int handle, int channel);

    /// <summary>
    /// Passed directly to BASS Init as the device number.
    /// </summary>
    public enum AudioDevice : int
    {
        Default = -1,
        NoOutput = 0,
        Device1 = 1,
        Device2 = 2,
        Device3 = 3,
        Device4 = 4,
        Device5 = 5,
        Device6 = 6,
        Device7 = 7,
        Device8 = 8
    }
}
