/*
 * Drives the main menu by acting on the option named in SelectedOption: opening song select in a
 * chosen mode, the online menu, settings or news, or asking to quit. Play entries are gated on the
 * song library first, then on a remote new-songs check. Coroutines wait for a scan or check to
 * finish and then call HandleSelection again, so the same choice resumes. Each frame Update shows
 * one-time notices once any player has skin data, opens the control mapper on Space, and passes
 * input to the base menu only while no dialog is open. Start and OnEnable restore the menu state,
 * run the background checks and start the rotating build tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired.UI.ControlMapper;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

public class MainMenu : BaseMenu
{
    [SerializeField] private GameObject songSelect, settingsMenu, onlineMenu;
    [SerializeField] private SongScan songScan;
    [SerializeField] private ControlMapper controlMapper;
    [SerializeField] private ConfirmationMenu confirmMenu;
    [SerializeField] private ConfirmationMenu notSupportedMenu;
    [SerializeField] private TextMeshProUGUI buildVersion, buildTag;
    [SerializeField] private RemoteIconAndSourceUpdater remoteIconAndSourceUpdater;

    /// <summary>
    /// Public flag that is true only while ScanForSongs waits for a rescan to finish.
    /// </summary>
    [HideInInspector] public bool IsLoadingSongs;

    [SerializeField]
    private News news;
    [SerializeField]
    private GameObject analyticsDialog;

    /// <summary>
    /// Keeps CheckForPopup from showing the v1 popup twice in one instance; the PlayerPrefs key
    /// keeps it from showing again in later sessions.
    /// </summary>
    private bool shownNotSupportedMenu;
    public MenuMusic MenuMusicPlayer;
    private bool isEOL;
    private bool needsStrikePatcher;
    private string notSupportedMenuHeader;
    private string notSupportedMenuMessage;
    private string linkToLoad;
    /// <summary>
    /// While true, Update returns before base.Update, so menu input is ignored until
    /// checkForNewSongs clears it.
    /// </summary>
    bool onlineMenuOpened;
    public GameObject BackgroundPanel;
    [SerializeField] ConfirmationMenu v1popup;
    /// <summary>
    /// While true, HandleSelection, MoveUp and MoveRight act on the news panel instead of the menu
    /// options.
    /// </summary>
    bool newsOpen;

    /// <summary>
    /// Static so the values survive scene reloads: the scene is loaded at most once per run, and
    /// the date tag is shown at most once per run.
    /// </summary>
    static bool LoadingFools;
    static bool shownFoolsTag;

    public override void HandleSelection()
    {
        // Selections are ignored while a song is starting from MIDI or while a scan is in
        // progress.
        if (GlobalVariables.startingFromMidi || songScan.isScanning) return;

        if (newsOpen)
        {
            news.moveNews(news.newsIndex);
            return;
        }

        switch (SelectedOption)
        {
            case "Quickplay":
                // A false result means a rescan has started or the empty-library dialog is
                // showing. Either way the selection ends here and is retried later.
                if (!PerformEOLCheck()) return;
                if (!GlobalVariables.Instance.checkedNewSongs)
                {
                    // The coroutine calls HandleSelection again once the check completes, so this
                    // branch runs a second time with checkedNewSongs set.
                    StartCoroutine(checkForNewSongs(true));
                    onlineMenuOpened = true;
                    return;
                }
                else
                {
                    if (DoFoolsCheck()) return;
                    songSelect.SetActive(true);
                    GlobalVariables.Instance.ReturnFromPractice = true;
                    GlobalVariables.Instance.IsPracticeMode = false;
                    // ReturnFromPractice is true and IsPracticeMode false, as in Versus. The game
                    // mode is Standard.
                    GlobalVariables.Instance.CurrentGameMode = StrikeCore.GameMode.Standard;
                    MenuMusicPlayer.ChangeSong(false);
                    SetObjectState(false, false);
                }
                break;
            case "Versus":
                if (!PerformEOLCheck()) return;
                if (!GlobalVariables.Instance.checkedNewSongs)
                {
                    StartCoroutine(checkForNewSongs(true));
                    return;
                }
                else
                {
                    if (DoFoolsCheck()) return;
                    songSelect.SetActive(true);
                    GlobalVariables.Instance.ReturnFromPractice = true;
                    GlobalVariables.Instance.IsPracticeMode = false;
                    GlobalVariables.Instance.CurrentGameMode = StrikeCore.GameMode.Versus;
                    MenuMusicPlayer.ChangeSong(false);
                    SetObjectState(false, false);
                }
                break;
            case "Practice":
                if (!PerformEOLCheck()) return;
                if (!GlobalVariables.Instance.checkedNewSongs)
                {
                    StartCoroutine(checkForNewSongs(true));
                    return;
                }
                else
                {
                    if (DoFoolsCheck()) return;
                    songSelect.SetActive(true);
                    // Practice inverts both flags and leaves CurrentGameMode at its previous
                    // value.
                    GlobalVariables.Instance.ReturnFromPractice = false;
                    GlobalVariables.Instance.IsPracticeMode = true;
                    MenuMusicPlayer.ChangeSong(false);
                    SetObjectState(false, false);
                }
                break;
            case "Settings":
                settingsMenu.SetActive(true);
                break;
            case "Quit":
                confirmMenu.SetData("Are you sure you want to quit?", "Yes", "No", () =>
                {
                    Application.Quit();
                });
                // Returns instead of breaking so the menu stays active behind the confirmation
                // dialog.
                return;
            case "Online":
                if (songScan.rescanSongs)
                {
                    StartCoroutine(ScanForSongs());
                    return;
                }
                else
                {
                    if (DoFoolsCheck()) return;
                    if (SongLibrary.songPaths.Count == 0)
                    {
                        confirmMenu.SetData("No songs were found!", "Scan Songs", "Don't Scan Songs",
                            RescanSongs, null);
                        return;
                    }
                    // Counts active players among the first four slots, so Players must hold at
                    // least four entries. For example, two active players give playersplaying = 2
                    // and the choice is refused.
                    int playersplaying = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        if (GlobalVariables.Instance.Players[i].IsActive) playersplaying++;
                    }

                    if (playersplaying > 1)
                    {
                        confirmMenu.SetData("Too many players! Only one player is supported!", "Okay", null);
                        return;
                    }

                    if (!GlobalVariables.Instance.checkedNewSongs)
                    {
                        StartCoroutine(checkForNewSongs(true));
                        return;
                    }
                    else
                    {
                        onlineMenu.SetActive(true);
                        SetObjectState(false, false);
                    }
                }
                break;
            case "News":
                newsOpen = true;
                News.MarkAsRead();
                news.ToggleNewsPanel(true, news.newsIndex);
                return;
            // Unknown options do nothing. Only the cases that break reach the code below, which
            // hides this menu and runs the base selection.
            default:
                return;
        }

        if (gameObject.activeSelf)
            gameObject.SetActive(false);
        base.HandleSelection();
    }
    IEnumerator ScanForSongs()
    {
        songScan.ScanForSongs();
        IsLoadingSongs = true;
        // Blocks until SongScan clears rescanSongs. HandleSelection then replays the option that
        // is still selected.
        yield return new WaitUntil(() => !songScan.rescanSongs);
        IsLoadingSongs = false;
        HandleSelection();
    }

    public override void MoveUp()
    {
        if (songScan.isScanning) return;
        if (newsOpen)
        {
            // Index 0 is the lower bound, so moving up on the first tab does nothing.
            if(news.newsIndex > 0)
                news.UpdateNewsTabs(news.newsIndex - 1);
            return;
        }
        base.MoveUp();
    }

    public override void MoveRight()
    {
        if (songScan.isScanning) return;
        if (newsOpen)
        {
            // Moves forward while newsIndex is below newsCount.
            if (news.newsIndex < news.newsCount)
                news.UpdateNewsTabs(news.newsIndex + 1);
            return;
        }
        base.MoveRight();
    }

    public override void ExitNewsMode()
    {
        if (newsOpen)
        {
            newsOpen = false;
            news.ToggleNewsPanel(false, news.newsIndex);
        }
    }

    public override void ResumeSelectedSong()
    {
        // With no current song nothing happens. Otherwise the song is pushed into song select and
        // selected at once, in Standard mode.
        if (BassAudioManager.Instance.CurrentSong != null)
        {
            GlobalVariables.Instance.ReturnFromPractice = true;
            GlobalVariables.Instance.IsPracticeMode = false;
            GlobalVariables.Instance.CurrentSong = BassAudioManager.Instance.CurrentSong;
            GlobalVariables.Instance.CurrentGameMode = StrikeCore.GameMode.Standard;
            songSelect.SetActive(true);
            songSelect.GetComponent<SongSelect>().SelectSong(GlobalVariables.Instance.CurrentSong);
            songSelect.GetComponent<SongSelect>().HandleSelection();
            MenuMusicPlayer.ChangeSong(false);
            gameObject.SetActive(false);
        }
    }

    IEnumerator checkForNewSongs(bool showPopup = true)
    {
        // The updater is expected to set GlobalVariables.Instance.checkedNewSongs when done. The
        // wait below depends on it and never ends otherwise.
        remoteIconAndSourceUpdater.CheckForUpdates(showPopup);
        yield return new WaitUntil(() => GlobalVariables.Instance.checkedNewSongs);
        onlineMenuOpened = false;
        // From Start, showPopup is false, so the check runs in the background without replaying a
        // selection.
        if (showPopup) HandleSelection();
    }

    protected override void Start()
    {
        base.Start();
        UpdateSupportedInfo();
        FadeBehaviour.Instance.FadeOut();
        DateTime time = DateTime.Now;
        // Seed from the clock plus a random offset. For example, month 3, day 5, minute 10, second
        // 20 and millisecond 500 give 3+5+50+40+500 = 598. Range then adds an int from -99999 up
        // to 99998, since its upper bound is exclusive.
        UnityEngine.Random.InitState(time.Month + time.Day + (60 - time.Minute) + (60 - time.Second) + (1000 - time.Millisecond) + UnityEngine.Random.Range(-99999, 99999));
        
        if (AnalyticsSettings.analyticsPermissionNeeded)
        {
            analyticsDialog.SetActive(true);
        }

        // Only one redirect applies, in this order: pending online menu, then pending song select,
        // then the online menu if icons were loaded last match. The first two flags are cleared so
        // they act once.
        if (GlobalVariables.Instance.canShowOnlineMenu)
        {
            gameObject.SetActive(false);
            onlineMenu.SetActive(true);
            GlobalVariables.Instance.canShowOnlineMenu = false;
        }
        else if (GlobalVariables.Instance.OpenSongSelect)
        {
            songSelect.SetActive(true);
            gameObject.SetActive(false);
            GlobalVariables.Instance.OpenSongSelect = false;
        }
        else if (CHNetManager.Instance.loadedIconsLastMatch)
        {
            onlineMenu.SetActive(true);
            gameObject.SetActive(false);
        }

        // An audio device failure takes precedence over any pending song error. Both dialog
        // buttons quit.
        if (!BassAudioManager.Instance.IsDeviceReady)
        {
            confirmMenu.SetData("bassinitfail", "Quit", null, QuitFromStart, QuitFromStart);
        }
        else if(GlobalVariables.Instance.showErrorMessage)
        {
            if (GlobalVariables.Instance.rescanSongsError)
            {
                confirmMenu.SetData("This song requires a rescan!", "Scan Songs", "Don't Scan Songs",RescanSongs, null);
            }
            else
            {
                confirmMenu.SetData("Couldn't load that song", "Continue", null);
            }

            // Both error flags are cleared after the dialog is set, so it is not shown again when
            // the menu restarts.
            GlobalVariables.Instance.rescanSongsError = false;
            GlobalVariables.Instance.showErrorMessage = false;
        }

        if (!GlobalVariables.Instance.checkedNewSongs)
        {
            StartCoroutine(checkForNewSongs(false));
        }
        
        Cursor.visible = GameOptions.mouse;
    }

    void QuitFromStart()
    {
        Application.Quit();
    }

    protected override void Update()
    {
        CheckForPopup();
        
        // Space opens the control mapper only when no other editor is open and the mapper is
        // enabled. Notes of active players are hidden first, and the cursor is shown for the
        // mapper.
        if (Input.GetKeyUp(KeyCode.Space) && !ColorProfileEditor.IsOpen() && !SongPathsManager.IsOpen() && !controlMapper.isOpen && controlMapper.enabled)
        {
            for (int i = 0; i < GlobalVariables.Instance.Players.Count; i++)
            {
                if (GlobalVariables.Instance.Players[i].IsActive)
                {
                    GlobalVariables.Instance.Players[i].Profile.HideAllNotes();
                }
            }
            controlMapper.Open();
            Cursor.visible = true;
        }

        // Repeats each frame until a button stores the isEOL preference. The
        // notSupportedMenu.isOpen test keeps the dialog from being set again while it is showing.
        if (isEOL && PlayerPrefs.GetInt("isEOL", 0) == 0)
        {
            for (int i = 0; i < GlobalVariables.Instance.Players.Count; i++)
            {
                if (GlobalVariables.Instance.Players[i].skinData != null && !notSupportedMenu.isOpen)
                {
                    notSupportedMenu.SetData(notSupportedMenuHeader, "Visit Website", "OK", () =>
                    {
                        OpenUpdateLink();
                    },
                    () =>
                    {
                        PerformEOLAction();
                    }, notSupportedMenuMessage);
                    break;
                }
            }
        }

        if (needsStrikePatcher && GlobalVariables.Instance.canPatchBCM)
        {
            for (int i = 0; i < GlobalVariables.Instance.Players.Count; i++)
            {
                if (GlobalVariables.Instance.Players[i].skinData != null && !notSupportedMenu.isOpen)
                {
                    notSupportedMenu.SetData(notSupportedMenuHeader, "Go to Discord", "Quit", () =>
                    {
                        OnOpenURL();
                    }, () =>
                    {
                        Application.Quit();
                    }, notSupportedMenuMessage);
                    // Clearing the flag makes the patcher notice appear at most once per menu
                    // instance, and the EOL notice cannot then replace it.
                    needsStrikePatcher = false;
                    break;
                }
            }
        }

        // Any open dialog, or a pending new-songs check, blocks base navigation for this frame.
        if (controlMapper.isOpen || confirmMenu.isOpen || notSupportedMenu.isOpen || onlineMenuOpened || v1popup.isOpen) return;

        base.Update();
    }

    void OpenUpdateLink()
    {
        Application.OpenURL(linkToLoad);
        PerformEOLAction();
    }

    void UpdateSupportedInfo()
    {
        int buildId = StrikeCore.StringUtils.ExtractCommitId(GlobalVariables.Instance.currentBuild);
        int currentBuild = StrikeCore.StringUtils.ExtractCommitId(BuildInfo.patchedVersion);
        // The notice is needed when the commit id in BuildInfo.patchedVersion is newer than the
        // running build's.
        needsStrikePatcher = currentBuild > buildId;
        // Remote setting defaults to supported, so without a remote value isEOL stays false.
        isEOL = !RemoteSettings.GetBool("isSupported", true);
        notSupportedMenuHeader = BuildInfo.updateHeader;
        notSupportedMenuMessage = BuildInfo.updateSubHeader;
        linkToLoad = BuildInfo.updateLink;
    }

    protected override void OnEnable()
    {
        buildVersion.text = GlobalVariables.Instance.currentBuild ?? "";
        base.OnEnable();
        // Volume is left alone when returning straight to song select.
        if (!GlobalVariables.Instance.OpenSongSelect)
            MenuMusicPlayer.EnableVolume();
        // Restarted on each enable, since Unity stops a GameObject's coroutines when it is
        // deactivated.
        StartCoroutine(buildTagLoop());
        if (!news.loadingNews)
            StartCoroutine(news.UpdateNews());
        BackgroundPanel.SetActive(true);
        MenuMusicPlayer.StartMusic();
        DiscordController.instance.UpdatePresence();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Unity's object null check skips the panel when it is unassigned or already destroyed.
        if (BackgroundPanel)
            BackgroundPanel.SetActive(false);
    }

    IEnumerator buildTagLoop()
    {
        yield return new WaitForEndOfFrame();
        var rnd = new System.Random();
        // The first pass shows the forced EOL strings in shuffled order.
        string[] buildTags = GlobalVariables.Instance.forcedEOLStrings.OrderBy(x => rnd.Next()).ToArray();
        int tagCount = 0;
        float time = Time.time;
        bool useSpecialJokes = false;

        while (true)
        {
            if (!shownFoolsTag && DateTime.Now.Day == 1 && DateTime.Now.Month == 4)
            {
                buildTag.text = "Uh oh, it's April Fools' again.\nYou know what that means, don't you?";
                shownFoolsTag = true;
                // The date message is held for 10 seconds before the normal rotation resumes.
                yield return new WaitForSeconds(10f);
            }

            if (tagCount < buildTags.Length)
            {
                string tag = buildTags[tagCount];
                // Tags containing {0} are formatted with the current OS user name.
                if (tag.Contains("{0}")) tag = string.Format(tag, Environment.UserName);

                buildTag.text = tag;
                tagCount++;
                // Each tag holds for 15 seconds, or 120 once the random jokes are in use.
                yield return new WaitForSeconds(useSpecialJokes ? 120 : 15);
                continue;
            }

            // Measured from the coroutine's start. Before ten minutes each pass reshuffles build
            // tags plus EOL strings. After that the random log text is shuffled once, and later
            // passes cycle that same order.
            if (Time.time - time >= 600)
            {
                // Switch to random jokes once the timer hits ten minutes.

                if (!useSpecialJokes)
                {
                    buildTags = GlobalVariables.Instance.randomLogText.OrderBy(_ => rnd.Next()).ToArray();

                    useSpecialJokes = true;
                }
            }
            else
            {
                var storage = new List<string>();
                storage.AddRange(GlobalVariables.Instance.buildTagStrings);
                storage.AddRange(GlobalVariables.Instance.forcedEOLStrings);
                buildTags = storage.OrderBy(_ => rnd.Next()).ToArray();
            }

            tagCount = 0;
            // Without this wait an empty tag list would loop with no yield and freeze the frame.
            if (buildTags.Length == 0) yield return new WaitForSeconds(15);
        }
    }

    public void SetCursorVisibility()
    {
        Cursor.visible = GameOptions.mouse;
    }

    void OnOpenURL()
    {
        StartCoroutine(OpenWebsiteAndCloseApp());
    }

    IEnumerator OpenWebsiteAndCloseApp()
    {
        // Yields to the end of the frame between opening the link and quitting the application.
        Application.OpenURL(BuildInfo.updateLink);
        yield return new WaitForEndOfFrame();
        Application.Quit();
    }

    void PerformEOLAction()
    {
        // Saved at once so the EOL notice stays dismissed in later sessions.
        PlayerPrefs.SetInt("isEOL", 1);
        PlayerPrefs.Save();
    }

    void CheckForPopup()
    {
        if (!shownNotSupportedMenu && PlayerPrefs.GetInt("v1shownpopup", 0) == 0)
        {

            for (int i = 0; i < GlobalVariables.Instance.Players.Count; i++)
            {
                if (GlobalVariables.Instance.Players[i].skinData != null && !v1popup.isOpen)
                {
                    // The strings are passed as given and both actions are null. The preference is
                    // stored as soon as the popup is set, not when it is closed.
                    v1popup.SetData("v1popupHeader", "v1popupReadGuide", "Continue", null, null, "v1popupMessage");
                    PlayerPrefs.SetInt("v1shownpopup", 1);
                    shownNotSupportedMenu = true;
                    
                    
                    break;
                }
            }
        }
    }
    public void RescanSongs()
    {
        // A scan is started, then the scan data is reset with true.
        songScan.ScanForSongs();
        songScan.ResetData(true);
    }

    /// <summary>
    /// Despite its name, this checks only the library: a pending rescan starts ScanForSongs, and an
    /// empty library shows the scan dialog. Only a usable library returns true.
    /// </summary>
    bool PerformEOLCheck()
    {
        if (songScan.rescanSongs)
        {
            StartCoroutine(ScanForSongs());
            return false;
        }
        if (SongLibrary.songPaths.Count == 0)
        {
            confirmMenu.SetData("No songs were found!", "Scan Songs", "Don't Scan Songs", RescanSongs, null);
            return false;
        }

        return true;
    }

    bool DoFoolsCheck()
    {
        // On the first of April, the first gameplay selection in a run loads another scene
        // instead. The static flag keeps this to once per run.
        if (!LoadingFools)
            if (DateTime.Now.Day == 1 && DateTime.Now.Month == 4)
            {
                SceneManager.LoadScene("Pongers");
                LoadingFools = true;
                return true;
            }

        return false;
    }
}
