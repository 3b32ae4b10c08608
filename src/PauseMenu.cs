/*
 * Runs the in-game pause menu. Awake and OnEnable choose the option list for practice, setlist,
 * local multiplayer or online host/client play, and HandleMenuOption dispatches on the selected
 * label, routing most destructive actions through the confirmation menu. In practice mode the A/B
 * loop markers can be set at the current song time or stepped with SeekBackward/SeekForward; each
 * step re-seeks the song and flags a section restart for resume. Offline, the pause and hide hooks
 * freeze Time.timeScale at 0, and resuming, seeking or restarting a section sets it back to 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StrikeCore;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class PauseMenu : BaseMenu
{
	/// <summary>
	/// A quarter second of song time divided by the speed percentage, so one step covers more song
	/// time at slower speeds; if GetFloatPercent is 0.5 the step is 0.5 seconds.
	/// </summary>
	private float SeekStep
	{
		get
		{
			return 0.25f / GameOptions.SongSpeed.GetFloatPercent;
		}
	}

	public GameManager Game;
	public InGameSettingsMenu InGameSettings;
	public SongSettingsMenu SongSettings;

	[SerializeField]
	private ConfirmationMenu confirmMenu;

	[SerializeField]
	private SongDetails songDetails;

	[SerializeField]
	private string[] practiceMenuStrings;

	[SerializeField]
	private string[] setlistStrings;

	[SerializeField]
	private string[] quickplayMultiplayer;

	[SerializeField]
	private string[] hostStrings;

	[SerializeField]
	private string[] clientStrings;

	[SerializeField]
	private TextMeshProUGUI APosText;

	[SerializeField]
	private TextMeshProUGUI BPosText;

	[SerializeField]
	private TextMeshProUGUI pausedText;

	[SerializeField]
	private TextMeshProUGUI scoreWarning;

	[SerializeField]
	private TextMeshProUGUI currentSectionName;

	[SerializeField]
	private TextMeshProUGUI currentSectionTitle;

	[SerializeField]
	private PracticeUI practiceUI;

	[SerializeField]
	private GameObject additionalMenuAssets;

	[SerializeField]
	private CanvasFader fader;

	[SerializeField]
	private CanvasFader persistantElementsFader;

	[SerializeField]
	private GameObject[] seekNavIconObjs;

	/// <summary>
	/// When true, resuming offline, "New Section" and "Restart Section" open the restart dialog
	/// instead of continuing.
	/// </summary>
	[HideInInspector]
	public bool SettingsChanged;

	/// <summary>
	/// Counted in Update so that base input handling begins only on the third Update after
	/// OnEnable.
	/// </summary>
	private int framesSinceEnable;

	/// <summary>
	/// Set by any A/B marker change; ResumeGame then restarts the practice section instead of
	/// simply unpausing.
	/// </summary>
	private bool restartSectionOnResume;

	/// <summary>
	/// True once the A marker has been stepped with seek; pressing "Set A Position" then keeps the
	/// stepped tick instead of taking the current song time. Cleared on resume and section restart.
	/// </summary>
	private bool aPositionSeeked;

	private bool bPositionSeeked;

	/// <summary>
	/// Starts at -1 so the first valid section index always writes the section name.
	/// </summary>
	private int lastSectionIndex = -1;

	private void Awake()
	{
		if (GlobalVariables.Instance.IsPracticeMode)
		{
			menuStrings = practiceMenuStrings;
			APosText.text = "A: 00:00:00";
			BPosText.text = "B: 00:00:00";

			// Replaces the seventh practice label so the entry reaches the "Versus" case, which
			// stops practice the same way as "Quickplay". This writes into the serialized array
			// itself.
			if (GlobalVariables.Instance.CurrentGameMode == GameMode.Versus)
				menuStrings[6] = "Versus";

			currentSectionTitle.gameObject.SetActive(false);
			currentSectionName.gameObject.SetActive(false);
		}
		else
		{
			currentSectionTitle.text = Localization.Strings.Get("Current Section:");

			if (GlobalVariables.Instance.IsSetlistActive)
				menuStrings = setlistStrings;
			else if (GlobalVariables.Instance.PlayerCount > 1)
				menuStrings = quickplayMultiplayer;

			APosText.gameObject.SetActive(false);
			BPosText.gameObject.SetActive(false);
		}

		// Background slots past the number of options start disabled.
		for (int i = menuStrings.Length; i < backgroundObjects.Length; i++)
			backgroundObjects[i].enabled = false;
	}

	protected override void Update()
	{
		UpdateSectionName();

		// While the confirmation dialog is open the counter does not advance, so the two-frame
		// delay only counts frames without the dialog.
		if (confirmMenu.isOpen || framesSinceEnable++ < 2)
			return;

		base.Update();
	}

	/// <summary>
	/// Resets practice state and seeks to the A position, hides the menu and clears every seek flag
	/// so the next resume starts clean.
	/// </summary>
	private void RestartSection()
	{
		Game.ResetPracticeState();
		Game.SeekToPracticeStart();
		PrepareMenu();
		Time.timeScale = 1f;
		restartSectionOnResume = false;
		bPositionSeeked = false;
		aPositionSeeked = false;
	}

	private void UpdatePositionText()
	{
		if (!GlobalVariables.Instance.IsPracticeMode)
		{
			return;
		}

		// Tick to seconds to hh:mm:ss, e.g. 75.4 seconds shows "A: 00:01:15".
		APosText.text = "A: " + TimeSpan.FromSeconds(Game.Chart.TickToTime(Game.PracticeStartTick)).ToString("hh\\:mm\\:ss");
		BPosText.text = "B: " + TimeSpan.FromSeconds(Game.Chart.TickToTime(Game.PracticeEndTick)).ToString("hh\\:mm\\:ss");
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		pausedText.text = Localization.Strings.Get("PAUSED");
		framesSinceEnable = 0;

		// Online play replaces the list chosen in Awake on every enable, because host and client
		// get different options.
		if (CHNetManager.Instance.IsOnline)
		{
			menuStrings = CHNetManager.Instance.IsHost ? hostStrings : clientStrings;
			RefreshOptions();
		}

		if (GlobalVariables.Instance.IsPracticeMode)
		{
			scoreWarning.text = "";
		}
		else
		{
			if (GlobalVariables.Instance.ScoreDisabledReason != ScoreDisableReason.None)
			{
				switch (GlobalVariables.Instance.ScoreDisabledReason)
				{
					case ScoreDisableReason.Modifier:
						scoreWarning.text = Localization.Strings.Get("ScoreDisabledModifier");
						break;
					case ScoreDisableReason.Pause:
						scoreWarning.text = Localization.Strings.Get("ScoreDisabledPause");
						break;
					case ScoreDisableReason.Bot:
						scoreWarning.text = Localization.Strings.Get("botnosave");
						break;
					default:
						break;
				}
			}
			else if (Game.PauseCount == 3)
				scoreWarning.text = Localization.Strings.Get("ScorePauseWarning");
			else
				scoreWarning.text = "";
		}

		UpdatePositionText();
	}

	public override void ShowHostMenu()
	{
		menuStrings = hostStrings;
		RefreshOptions();
		SelectOption(0, true);
	}

	public void PrepareMenu()
	{
		songDetails.Hide();
		fader.SetAlpha(0f);
		SetMenuHidden(true);
	}

	public void CloseMenu()
	{
		songDetails.Show();
		persistantElementsFader.FadeOut(true);
		fader.FadeToAlpha(0f);
		SetMenuHidden(false);
		SetSeekIconsActive(false);
	}

	private void StartPractice()
	{
		GlobalVariables.Instance.IsPracticeMode = true;
		FadeBehaviour.Instance.LoadScene("Gameplay", 0f);
	}

	private void StopPractice()
	{
		GlobalVariables.Instance.IsPracticeMode = false;
		FadeBehaviour.Instance.LoadScene("Gameplay", 0f);
	}

	/// <summary>
	/// Shows the persistent song elements, or restarts their timer if they are already visible. It
	/// then clears hit state and rebuilds the note list from the source track, so notes already
	/// removed during play come back, before jumping the song time to the tick.
	/// </summary>
	private void SeekToTick(uint tick)
	{
		songDetails.Refresh();

		// The fade-in happens with timeScale set back to 1.
		if (!persistantElementsFader.IsVisible)
		{
			Time.timeScale = 1f;
			persistantElementsFader.FadeIn();
		}
		else
			persistantElementsFader.RestartTimer();

		Game.NoteTrack.ResetHitState();

		// The copy is made only when the counts differ; equal counts keep the current list.
		if (Game.NoteTrack.Notes.Count != Game.NoteTrack.SourceTrack.Notes.Count)
			Game.NoteTrack.Notes = new List<Note>(Game.NoteTrack.SourceTrack.Notes);

		Game.SongTime = Game.Chart.TickToTime(tick);
	}

	/// <summary>
	/// Hosts ask the lobby for players instead. Otherwise the setlist index advances, and reaching
	/// Count means the last song was passed: with 3 songs, index 2 becomes 3 and play returns to
	/// song select.
	/// </summary>
	private void SkipSong()
	{
		if (CHNetManager.Instance.IsHost)
		{
			OnlineLobbyMenu.Instance.SendRequestPlayers();
			return;
		}

		GlobalVariables.Instance.SetlistIndex++;

		if (GlobalVariables.Instance.SetlistIndex == SongLibrary.Setlist.Count)
		{
			ReturnToSongSelect();
			return;
		}

		GlobalVariables.Instance.CurrentSong = SongLibrary.Setlist[GlobalVariables.Instance.SetlistIndex];
		RestartSong();
	}

	private void UpdateSectionName()
	{
		if (Game.CurrentSectionIndex == -1)
		{
			return;
		}

		// The label is written only when the section index changes, not on every frame.
		if (Game.CurrentSectionIndex != lastSectionIndex)
		{
			currentSectionName.text = Game.Chart.Sections[Game.CurrentSectionIndex].Name;
			lastSectionIndex = Game.CurrentSectionIndex;
		}
	}

	private void SetSeekIconsActive(bool active)
	{
		foreach (GameObject icon in seekNavIconObjs)
			icon.SetActive(active);
	}

	private void RestartSong()
	{
		Game.StopSong(true);

		// A host reports a restarting status to the lobby instead of reloading the scene itself.
		if (CHNetManager.Instance.IsHost)
		{
			OnlineLobbyMenu.Instance.SetPlayerStatus(GameStateType.Restarting);
			return;
		}

		FadeBehaviour.Instance.LoadScene("Gameplay", 0f);
	}

	private void QuitToMainMenu()
	{
		GlobalVariables.Instance.ResetPlayers(true);
		Game.StopSong(false);

		// Online, the song speed, session and audio resets below are skipped and the lobby takes
		// over.
		if (CHNetManager.Instance.IsOnline)
		{
			OnlineLobbyMenu.Instance.ReturnToLobby();
			return;
		}

		GameOptions.SongSpeed.CurrentValue = GlobalVariables.Instance.SavedSongSpeed;
		GlobalVariables.Instance.ReloadSong = false;
		GlobalVariables.Instance.OpenSongSelect = false;
		GlobalVariables.Instance.IsSetlistActive = false;
		GlobalVariables.Instance.ResetSession(true);
		BassAudioManager.Instance.ResetSong();
		FadeBehaviour.Instance.LoadScene("Main Menu", 0f);
	}

	private void ReturnToSongSelect()
	{
		GameOptions.SongSpeed.CurrentValue = GlobalVariables.Instance.SavedSongSpeed;
		GlobalVariables.Instance.OpenSongSelect = true;
		GlobalVariables.Instance.ResetSession(true);
		// Practice mode on the song select screen follows the inverse of ReturnFromPractice.
		GlobalVariables.Instance.IsPracticeMode = !GlobalVariables.Instance.ReturnFromPractice;
		GlobalVariables.Instance.IsSetlistActive = false;
		BassAudioManager.Instance.ResetSong();
		FadeBehaviour.Instance.LoadScene("Main Menu", 0f);
	}

	private void ResumeGame()
	{
		// Changed settings block a plain resume offline; the dialog offers a full restart or song
		// select.
		if (SettingsChanged && !CHNetManager.Instance.IsOnline)
		{
			confirmMenu.Show("You must restart, settings were changed", "Restart", "Quit", RestartSong, ReturnToSongSelect, null);
			return;
		}

		bPositionSeeked = false;
		aPositionSeeked = false;
		Time.timeScale = 1f;
		persistantElementsFader.FadeOut(true);
		ResetMenu();
		SelectOption("Resume");

		// A restart requested by the game takes precedence and is cleared afterwards; a local
		// marker change restarts the section without clearing anything in Game.
		if (Game.RestartPending)
		{
			RestartSection();
			Game.RestartPending = false;
		}
		else if (restartSectionOnResume)
			RestartSection();
		else
		{
			PrepareMenu();
			Game.Unpause(null);
		}
	}

	public override void OnResume()
	{
		ResumeGame();
	}

	public override void SeekBackward()
	{
		switch (SelectedOption)
		{
			case "Set A Position":
				{
					// The new A time is clamped at zero before converting back to a tick.
					float time = Game.Chart.TickToTime(Game.PracticeStartTick) - SeekStep;

					if (time < 0f)
						time = 0f;

					uint tick = Game.Chart.TimeToTick(time, true);

					// A step that would reach or pass B leaves A where it was. While B is 0, as
					// after Clear A/B, every step fails this test and A stays put.
					if (tick >= Game.PracticeEndTick)
						tick = Game.PracticeStartTick;

					Game.PracticeStartTick = Game.APositionTick = tick;
					SeekToTick(tick);
					UpdatePositionText();
					practiceUI.ResetHitCounts();
					restartSectionOnResume = true;
					aPositionSeeked = true;
					break;
				}
			case "Set B Position":
				{
					float time = Game.Chart.TickToTime(Game.PracticeEndTick) - SeekStep;
					float songLength = (float)GlobalVariables.Instance.LoadedSong.Length;

					if (time > songLength)
						time = songLength;

					uint tick = Game.Chart.TimeToTick(time, true);

					// A step landing at or before A keeps the old B. For example, with A at 960
					// and B at 1200, a step to 900 leaves B at 1200.
					if (tick <= Game.PracticeStartTick)
						tick = Game.PracticeEndTick;

					if (tick < Game.PracticeStartTick)
						tick = Game.PracticeStartTick;

					Game.PracticeEndTick = Game.BPositionTick = tick;
					SeekToTick(tick);
					UpdatePositionText();
					practiceUI.ResetHitCounts();
					restartSectionOnResume = true;
					bPositionSeeked = true;
					break;
				}
		}
	}

	public override void SeekForward()
	{
		switch (SelectedOption)
		{
			case "Set A Position":
				{
					// Forward A steps need no zero clamp but use the same check against B.
					float time = Game.Chart.TickToTime(Game.PracticeStartTick) + SeekStep;
					uint tick = Game.Chart.TimeToTick(time, true);

					if (tick >= Game.PracticeEndTick)
						tick = Game.PracticeStartTick;

					Game.PracticeStartTick = Game.APositionTick = tick;
					SeekToTick(tick);
					UpdatePositionText();
					practiceUI.ResetHitCounts();
					restartSectionOnResume = true;
					aPositionSeeked = true;
					break;
				}
			case "Set B Position":
				{
					float time = Game.Chart.TickToTime(Game.PracticeEndTick) + SeekStep;
					float songLength = (float)GlobalVariables.Instance.LoadedSong.Length;

					// B cannot move past the loaded song's length.
					if (time > songLength)
						time = songLength;

					uint tick = Game.Chart.TimeToTick(time, true);

					if (tick <= Game.PracticeStartTick)
						tick = Game.PracticeEndTick;

					if (tick < Game.PracticeStartTick)
						tick = Game.PracticeStartTick;

					Game.PracticeEndTick = Game.BPositionTick = tick;
					SeekToTick(tick);
					UpdatePositionText();
					practiceUI.ResetHitCounts();
					restartSectionOnResume = true;
					bPositionSeeked = true;
					break;
				}
		}
	}

	protected override void UpdateBackgroundVisibility()
	{
		base.UpdateBackgroundVisibility();

		for (int i = 0; i < backgroundObjects.Length; i++)
		{
			// Only backgrounds for the currently visible options stay enabled.
			backgroundObjects[i].enabled = (i < VisibleOptionCount);
		}
	}

	protected override void SetPauseSeekState(bool playSound = true)
	{
		base.SetPauseSeekState(playSound);

		// On the A/B entries the seek icons are shown and timeScale is left unchanged, so the song
		// can keep playing while stepping. Other entries freeze time offline and hide the icons.
		switch (SelectedOption)
		{
			case "Set A Position":
			case "Set B Position":
			{
				SetSeekIconsActive(true);
				return;
			}
		}

		if (!CHNetManager.Instance.IsOnline)
		{
			Time.timeScale = 0f;
		}
		SetSeekIconsActive(false);
	}

	protected override void SetSeekStateOnHide(bool playSound = true)
	{
		base.SetSeekStateOnHide(playSound);

		// Same rule as SetPauseSeekState, applied when the menu is hidden.
		switch (SelectedOption)
		{
			case "Set A Position":
			case "Set B Position":
			{
				SetSeekIconsActive(true);
				return;
			}
		}

		if (!CHNetManager.Instance.IsOnline)
		{
			Time.timeScale = 0f;
		}
		SetSeekIconsActive(false);
	}

	public override void HandleMenuOption()
	{
		switch (SelectedOption)
		{
			case "New Song":
			{
				confirmMenu.Show("Are you sure you want to quit?", "Yes", "No", ReturnToSongSelect, null, null);
				break;
			}
			case "Quit":
			{
				confirmMenu.Show("Are you sure you want to quit?", "Yes", "No", QuitToMainMenu, null, null);
				break;
			}
			case "Restart":
			{
				confirmMenu.Show("Are you sure you want to restart?", "Yes", "No", RestartSong, null, null);
				break;
			}
			case "Practice":
			{
				confirmMenu.Show("Are you sure you want to practice?", "Yes", "No", StartPractice, null, null);
				break;
			}
			case "Quickplay":
			case "Versus":
			{
				confirmMenu.Show("Are you sure you want to stop practicing?", "Yes", "No", StopPractice, null, null);
				break;
			}
			case "Resume":
			{
				ResumeGame();
				break;
			}
			case "Options":
			{
				base.gameObject.SetActive(false);
				InGameSettings.gameObject.SetActive(true);
				break;
			}
			case "Song Settings":
			{
				base.gameObject.SetActive(false);
				SongSettings.gameObject.SetActive(true);
				break;
			}
			case "Set A Position":
			{
				SetSeekIconsActive(true);

				// A stepped A marker is kept; otherwise A is taken from the current song time.
				if (aPositionSeeked)
				{
					break;
				}

				uint tick = Game.Chart.TimeToTick(Game.SongTime, true);
				Game.PracticeStartTick = (Game.APositionTick = tick);
				UpdatePositionText();
				practiceUI.ResetHitCounts();
				restartSectionOnResume = true;
				break;
			}
			case "Set B Position":
			{
				uint tick = Game.Chart.TimeToTick(Game.SongTime, true);

				// B is set only if it falls after A and was not already stepped.
				if (tick > Game.PracticeStartTick && !bPositionSeeked)
				{
					Game.PracticeEndTick = (Game.BPositionTick = tick);
					UpdatePositionText();
					practiceUI.ResetHitCounts();
					restartSectionOnResume = true;
				}
				break;
			}
			case "Clear A/B":
			{
				// Does nothing unless a marker is set; otherwise both markers and the practice
				// range are zeroed, and the section restarts immediately.
				if (Game.APositionTick > 0u || Game.BPositionTick > 0u)
				{
					Game.APositionTick = (Game.BPositionTick = 0u);
					Game.PracticeStartTick = (Game.PracticeEndTick = 0u);
					UpdatePositionText();
					practiceUI.ResetHitCounts();
					restartSectionOnResume = true;
					bPositionSeeked = false;
					aPositionSeeked = false;
					RestartSection();
				}
				break;
			}
			case "New Section":
			{
				if (SettingsChanged)
				{
					confirmMenu.Show("You must restart, settings were changed", "Restart", "Quit", RestartSong, null, null);
				}
				else
				{
					// Hands control to the section selector, hiding the menu and letting time run
					// again.
					Game.SectionSelectMenu.SetActive(true);
					PrepareMenu();
					Time.timeScale = 1f;
				}
				break;
			}
			case "Restart Section":
			{
				if (SettingsChanged)
				{
					confirmMenu.Show("You must restart, settings were changed", "Restart", "Quit", RestartSong, null, null);
				}
				else
				{
					RestartSection();
				}
				break;
			}
			case "Skip Song":
			{
				confirmMenu.Show("Are you sure you want to skip this song?", "Yes", "No", SkipSong, null, null);
				break;
			}
			case "End Setlist":
			{
				// Ending the setlist goes through the lobby's leave request.
				confirmMenu.Show("Are you sure you want to end the current setlist?", "Yes", "No", OnlineLobbyMenu.Instance.SendLeaveRequest, null, null);
				break;
			}
		}
	}
}
