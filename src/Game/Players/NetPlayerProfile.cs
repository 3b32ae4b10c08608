/*
 * Holds one player's settings as named INI settings with defaults, read from a profile file's
 * "Profile" section, along with colours read from a separate file picked by the colour profile
 * setting. Typed properties turn the stored integers into enums and flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using StrikeCore;

public class NetPlayerProfile
{
    public readonly StringSetting playerName = new StringSetting("player_name", "Player");
    public readonly IntSetting isBot = new IntSetting("bot", 0);
    public readonly IntSetting leftyFlip = new IntSetting("lefty_flip", 0);
    public readonly IntSetting displayName = new IntSetting("display_name", 0);
    public readonly IntSetting isAccuracyDisplay = new IntSetting("accuracy_display", 0);
    public readonly IntSetting tilt = new IntSetting("tilt", 1);
    public readonly IntSetting noteSpeed = new IntSetting("note_speed", 7);
    public readonly IntSetting highwayLength = new IntSetting("highway_length", 100);
    public readonly IntSetting altTaps = new IntSetting("alt_taps", 0);
    public readonly IntSetting gamepadMode = new IntSetting("gamepad_mode", 0);
    public readonly IntSetting dynamicsMode = new IntSetting("dynamics_mode", 0);
    public readonly IntSetting velocityThreshold = new IntSetting("velocity_threshold", 64);
    public readonly ControllerTypeSetting controllerType = new ControllerTypeSetting("controller_type", ControllerType.FiveFret);
    public readonly IntSetting instrumentSetting = new IntSetting("instrument", (int)StrikeCore.Instrument.Lead);
    public readonly IntSetting difficulty = new IntSetting("difficulty", (int)ChartData.DifficultyLevel.Expert);
    public readonly IntSetting modifiers = new IntSetting("modifiers", 0);
    public readonly StringSetting colorProfile = new StringSetting("color_profile", "Default");
    public readonly ColorSettings colorSettings = new ColorSettings();
    public bool isRemotePlayer;

    /// <summary>
    /// Load reads only the settings in this array, so a setting left out of it keeps its default;
    /// colorSettings is read separately.
    /// </summary>
    IEnumerable<IGameSetting> All => new IGameSetting[]
    {
        playerName, isBot, leftyFlip, displayName, isAccuracyDisplay, tilt, noteSpeed, highwayLength, altTaps,
        gamepadMode, dynamicsMode, velocityThreshold, controllerType, instrumentSetting, difficulty, modifiers, colorProfile
    };

    /// <summary>Reads the profile's settings, and its colour profile from colors/NAME.ini beside it.</summary>
    public void Load(string path)
    {
        var iniFile = new INIParser();
        iniFile.Open(path);
        foreach (IGameSetting setting in All)
            setting.ReadIni(iniFile, "Profile");
        iniFile.Close();
        // This path uses colorProfile as just read, so it has to come after the loop. For example,
        // a profile at /p/me.ini with the default "Default" gives /p/colors/Default.ini.
        string colorPath = Path.Combine(Path.GetDirectoryName(path), "colors", colorProfileName + ".ini");
        // If the file is missing, the colours keep their current values.
        if (File.Exists(colorPath))
        {
            var colorFile = new INIParser();
            colorFile.Open(colorPath);
            colorSettings.Read(colorFile);
        }
    }

    public StrikeCore.Instrument instrument
    {
        get => (StrikeCore.Instrument)instrumentSetting.CurrentValue;
        set => instrumentSetting.CurrentValue = (int)value;
    }

    public ChartData.Instrument ChartInstrument => ChartProcessor.ToInstrumentType(instrument);
    public ChartData.DifficultyLevel Difficulty => (ChartData.DifficultyLevel)difficulty.CurrentValue;
    public string colorProfileName => colorProfile.CurrentValue;

    /// <summary>
    /// modifiers is a bit mask, so this is true when any bit of the given flag is set.
    /// </summary>
    public bool HasModifier(Modifier modifier) => ((Modifier)modifiers.CurrentValue & modifier) != 0;
    public bool HasModChartModifier => HasModifier(Modifier.NoNotes);
    public bool IsDrumsInstrument => instrument == StrikeCore.Instrument.Drums || instrument == StrikeCore.Instrument.ProDrums;
    public bool IsAnyDrumsController => controllerType.GetControllerType == ControllerType.Drums || controllerType.GetControllerType == ControllerType.FiveLaneDrums;
    public bool IsGHLController => controllerType.GetControllerType == ControllerType.GHLiveGuitar;
    /// <summary>
    /// This relies on IntSetting converting implicitly to bool; IsAutoPlay in PlayerControl does
    /// the same with isBot.
    /// </summary>
    public bool IsGamepadMode() => gamepadMode;

    public void RandomizeColors()
    {
        foreach (IGameSetting setting in colorSettings.All)
            ((ColorSetting)setting).CurrentValue = UnityEngine.Random.Range(0, 0x1000000);
    }

    /// <summary>Hides the notes of every highway that this profile plays, as when the control mapper opens over it.</summary>
    public void HideAllNotes()
    {
        // This scans the scene on every call and matches by reference, so only players holding
        // this exact profile object are affected.
        foreach (BasePlayer player in UnityEngine.Object.FindObjectsOfType<BasePlayer>())
            if (player.Input?.Profile == this)
                player.GetComponent<BaseNeckController>()?.HideAllNotes();
    }
}

public class ControllerTypeSetting : IntSetting
{
    public ControllerTypeSetting(string name, ControllerType defaultValue) : base(name, (int)defaultValue) { }

    public ControllerType GetControllerType => (ControllerType)CurrentValue;
}
