/*
 * Declares the game's user settings as static fields. Each field is built with
 * SectionKey.Settings, so its constructor registers it with Settings, which loads and saves the
 * settings by key name in an INI file. The values given here are the defaults each setting holds
 * until Settings.Load reads the file. Static fields are initialized in textual order, so the
 * settings register, and are later read and written, in the order they are declared here. The stem
 * volumes from CreateStemVolumes fall between MissVolume and MuteOnMiss.
 */
using StrikeCore;

/// <summary>
/// These settings join the registry only when GameOptions' static fields are initialized, so the
/// class has to be touched before Settings.Load or Save for them to be included.
/// </summary>
public static class GameOptions
{
    /// <summary>
    /// IntSetting converts implicitly to int and to bool (non-zero is true), so callers can use
    /// these fields directly as numbers or as switches.
    /// </summary>
    public static readonly IntSetting AudioDriver = new IntSetting(SectionKey.Settings, "audio_driver", 0);
    public static readonly IntSetting AudioLatency = new IntSetting(SectionKey.Settings, "audio_latency", 1);
    public static readonly IntSetting VideoLatency = new IntSetting(SectionKey.Settings, "video_latency", 0);
    public static readonly IntSetting OutputDevice = new IntSetting(SectionKey.Settings, "output_device", -1);
    public static readonly IntSetting MasterVolume = new IntSetting(SectionKey.Settings, "master_volume", 100);
    public static readonly IntSetting SfxVolume = new IntSetting(SectionKey.Settings, "sfx_volume", 100);
    public static readonly IntSetting MenuSfxVolume = new IntSetting(SectionKey.Settings, "menu_sfx_volume", 100);
    /// <summary>
    /// GetFloatPercent divides by 100, so this default of 70 reads there as 0.7f, and the volumes
    /// that default to 100 read as 1f.
    /// </summary>
    public static readonly IntSetting PreviewVolume = new IntSetting(SectionKey.Settings, "preview_volume", 70);
    public static readonly IntSetting MissVolume = new IntSetting(SectionKey.Settings, "miss_volume", 25);
    public static readonly IntSetting[] StemVolumes = CreateStemVolumes();
    public static readonly IntSetting MuteOnMiss = new IntSetting(SectionKey.Settings, "mute_on_miss", 1);
    public static readonly IntSetting SongSpeed = new IntSetting(SectionKey.Settings, "song_speed", 100);
    /// <summary>
    /// GetFloatSecond divides by 1000, so this default of 20 reads there as 0.02f.
    /// </summary>
    public static readonly IntSetting NoteReleaseGrace = new IntSetting(SectionKey.Settings, "note_release_grace", 20);
    public static readonly IntSetting StrumRepeatWindow = new IntSetting(SectionKey.Settings, "strum_repeat_window", 30);
    public static readonly IntSetting noteSize = new IntSetting(SectionKey.Settings, "note_size", 100);
    public static readonly IntSetting MenuBackground = new IntSetting(SectionKey.Settings, "menu_background", 1);
    public static readonly IntSetting _BackgroundOverride = new IntSetting(SectionKey.Settings, "background_override", -2);
    public static readonly IntSetting _SongBackground = new IntSetting(SectionKey.Settings, "song_background", 1);
    public static readonly IntSetting _SongVideo = new IntSetting(SectionKey.Settings, "song_video", 1);
    public static readonly IntSetting NoFail = new IntSetting(SectionKey.Settings, "no_fail", 0);
    public static readonly IntSetting ShowHitWindow = new IntSetting(SectionKey.Settings, "show_hit_window", 0);
    public static readonly IntSetting ShowHitEffects = new IntSetting(SectionKey.Settings, "show_hit_effects", 1);
    public static readonly IntSetting ParticlesEnabled = new IntSetting(SectionKey.Settings, "particles", 1);
    public static readonly IntSetting FretAnimations = new IntSetting(SectionKey.Settings, "fret_animations", 1);
    public static readonly IntSetting ShowSpriteAnimations = new IntSetting(SectionKey.Settings, "sprite_animations", 1);
    public static readonly IntSetting StarPowerHighlight = new IntSetting(SectionKey.Settings, "star_power_highlight", 1);
    public static readonly IntSetting CountdownInBeats = new IntSetting(SectionKey.Settings, "countdown_in_beats", 0);
    public static readonly IntSetting FocusPauseEnabled = new IntSetting(SectionKey.Settings, "pause_on_focus_lost", 1);
    public static readonly IntSetting AutoResumeOnFocus = new IntSetting(SectionKey.Settings, "resume_on_focus", 1);
    public static readonly IntSetting ShowOnlineNames = new IntSetting(SectionKey.Settings, "show_online_names", 1);
    public static readonly IntSetting HideOnlineBots = new IntSetting(SectionKey.Settings, "hide_online_bots", 0);
    public static readonly IntSetting HideRemoteSoloCounter = new IntSetting(SectionKey.Settings, "hide_remote_solo_counter", 0);
    public static readonly IntSetting ApplyRemoteSettings = new IntSetting(SectionKey.Settings, "apply_remote_settings", 1);
    public static readonly IntSetting AdvancedDrumEffects = new IntSetting(SectionKey.Settings, "advanced_drum_effects", 1);
    public static readonly IntSetting mouse = new IntSetting(SectionKey.Settings, "mouse_cursor", 0);
    // Where the online menu connects: a lobby server on this machine unless settings.ini says otherwise.
    public static readonly StringSetting ServerAddress = new StringSetting(SectionKey.Settings, "server_address", "127.0.0.1");
    /// <summary>
    /// The default port follows CHNet.Core.Protocol.DefaultPort; a port saved in the INI file
    /// replaces it on load.
    /// </summary>
    public static readonly IntSetting ServerPort = new IntSetting(SectionKey.Settings, "server_port", CHNet.Core.Protocol.DefaultPort);
    public static readonly StringSetting ServerPassword = new StringSetting(SectionKey.Settings, "server_password", "");
    public static readonly IntSetting Spectate = new IntSetting(SectionKey.Settings, "spectate", 0);

    /// <summary>
    /// Builds one volume setting per name in BassAudioManager.StemNames, keyed "vol_" plus that
    /// name, with a default of 100, so StemVolumes[i] belongs to StemNames[i]. Two equal stem names
    /// would give two settings on the same INI key.
    /// </summary>
    static IntSetting[] CreateStemVolumes()
    {
        var volumes = new IntSetting[BassAudioManager.StemNames.Length];
        for (int i = 0; i < volumes.Length; i++)
            volumes[i] = new IntSetting(SectionKey.Settings, "vol_" + BassAudioManager.StemNames[i], 100);
        return volumes;
    }
}
