/*
 * Binds a player slot to a profile and a Rewired player. A slot is active only while it has a
 * profile.
 */
using System.Collections.Generic;

public class PlayerControl
{
    public NetPlayerProfile Profile;
    public Rewired.Player RewiredPlayer;
    public int PlayerIndex;
    public int starPowerType;
    public bool ManualStarPower;
    public bool InCalibrator = true;
    public string skinData;

    public bool IsActive => Profile != null;
    /// <summary>
    /// This and IsAutoPlay read Profile without a check, so call them only on active slots.
    /// </summary>
    public bool IsRemote => Profile.isRemotePlayer;
    public bool IsAutoPlay => Profile.isBot;

    public bool UsesDigitalPads() => Profile.IsAnyDrumsController && Profile.IsGamepadMode();
}

public class ControllerManager
{
    public bool MenuInputEnabled = true;

    public IEnumerable<PlayerControl> CurrentControllerStates => GlobalVariables.Instance.Players;

    public void SetMenuInputEnabled(bool enabled)
    {
        MenuInputEnabled = enabled;
    }
}

public class ProfileManager
{
    public NetPlayerProfile CreateProfile(bool local, bool remote)
    {
        return new NetPlayerProfile { isRemotePlayer = remote };
    }
}

public enum ScoreDisableReason
{
    None,
    Modifier,
    Pause,
    Bot
}
