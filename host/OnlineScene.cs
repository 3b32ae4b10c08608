// The online screens of the Main Menu scene (what Unity would load from its asset): the lobby's chat and
// player name plates, the player selection panels, and the setlist and spectator count shown with the song
// select while songs are chosen;
// and those of the Gameplay scene: the spectator count and each player's status on the results.
using TMPro;
using UnityEngine;

public static partial class Scenes
{
	static void OnlineMenuScene(OnlineMenu online, SongSelect songSelect)
	{
		online.chatText = Text("Canvas/OnlineMenu/Chat");
		Make("Canvas/OnlineMenu/Player Selection", typeof(RectTransform), typeof(PlayerSelectionCanvas));
		for (int i = 0; i < 4; i++)
		{
			var plate = Make("Canvas/OnlineMenu/Player " + (i + 1), typeof(RectTransform), typeof(TextMeshProUGUI), typeof(PlayerProfileMenu)).GetComponent<PlayerProfileMenu>();
			plate.PlayerIndex = i;
			plate.nameText = plate.GetComponent<TextMeshProUGUI>();
			plate.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -40 * i);
			string path = "Canvas/OnlineMenu/Player Selection/Player " + (i + 1);
			var panel = Make(path, typeof(RectTransform), typeof(PlayerSelectionMenu)).GetComponent<PlayerSelectionMenu>();
			panel.PlayerIndex = i;
			panel.NameText = Text(path + "/Name");
			panel.PingText = Text(path + "/Ping");
			panel.StatusText = Text(path + "/Status");
			panel.NameText.enabled = panel.PingText.enabled = panel.StatusText.enabled = false;
		}
		var setlist = Make("Canvas/OnlineMenu/Setlist", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(SetlistMenu)).GetComponent<SetlistMenu>();
		setlist.ListText = setlist.GetComponent<TextMeshProUGUI>();
		Make("Canvas/OnlineMenu/Setlist/Spectators", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(SpectatorCount));
		setlist.gameObject.SetActive(false);
		online.songSelection = new[] { songSelect.gameObject, setlist.gameObject };
	}

	static void OnlineGameplayScene()
	{
		Make("HUD/Spectators", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(SpectatorCount));
		for (int i = 0; i < 4; i++)
		{
			string path = "Canvas/Results/Player " + (i + 1);
			var box = Make(path, typeof(RectTransform), typeof(PlayerStatsBox)).GetComponent<PlayerStatsBox>();
			box.PlayerIndex = i;
			box.PingText = Text(path + "/Ping");
			box.StatusText = Text(path + "/Status");
		}
	}
}
