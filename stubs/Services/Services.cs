// Stand-ins for the outside services the game talks to: Unity's remote settings and analytics consent,
// and Discord rich presence. Nothing is reached; remote settings give their defaults, presence is kept locally.
namespace UnityEngine
{
	public static class RemoteSettings
	{
		public static bool GetBool(string key, bool defaultValue) => defaultValue;
	}

	public static class AnalyticsSettings
	{
		public static bool analyticsPermissionNeeded = false;
	}
}

public class DiscordController
{
	public static readonly DiscordController instance = new DiscordController();
	public void UpdatePresence() { }
}
