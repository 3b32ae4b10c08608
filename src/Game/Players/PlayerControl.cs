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

    public NetPlayerProfile Settings => Profile;
    public NetPlayerProfile settings => Profile;
    public NetPlayerProfile currentMod => Profile;
    public NetPlayerProfile GameplayParameters => Profile;
    public NetPlayerProfile CurTeam => Profile;
    public NetPlayerProfile PlayerData => Profile;

    public Rewired.Player Player => RewiredPlayer;
    public Rewired.Player Controller => RewiredPlayer;
    public Rewired.Player InputSystemController => RewiredPlayer;

    public bool IsActive => Profile != null;
    public bool isJoined => IsActive;
    public bool IsRemote => Profile.isRemotePlayer;
    public bool IsAutoPlay => Profile.isBot;
    /// <summary>A slot that takes part in this game's song: a local player, or a remote one shown here (the versus stats tell them apart).</summary>
    public bool LocalUser => IsActive;

    public bool UsesDigitalPads() => Profile.IsAnyDrumsController && Profile.IsGamepadMode();
}

public static class PlayerControlExtensions
{
    public static bool IsBot(PlayerControl player) => player.Profile.isBot;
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
