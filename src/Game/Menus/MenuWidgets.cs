/*
 * Menu pieces built on Unity and TextMeshPro: a yes/no popup driven by MenuInput, a fader for a
 * group of texts, a song caption, three BaseMenu screens, a scene-loading coroutine and a lazily
 * loaded key-to-text table. The BaseMenu screens rebuild menuStrings from their source (the
 * registered int settings, the song speed or the chart's sections), then select the same index
 * again so the cursor stays on its row. The popup, the fader and the scene fade time themselves by
 * frame count or unscaled time, so they keep working while Time.timeScale is zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>A yes/no popup over a menu.</summary>
public class ConfirmationMenu : MonoBehaviour
{
    public TextMeshProUGUI HeaderText;
    public TextMeshProUGUI MessageText;
    public TextMeshProUGUI YesText;
    public TextMeshProUGUI NoText;
    public Color SelectedColor = Color.yellow;
    Action yesAction, noAction;
    bool yesSelected, open;
    /// <summary>
    /// openedFrame lets Update skip the frame SetData ran in, so the key press that opened the
    /// popup cannot also answer it.
    /// </summary>
    int openedFrame = -1, closedFrame = -1;

    /// <summary>Open, or closed in this frame: the key that answered the popup is not the menu's beneath.</summary>
    public bool isOpen => open || closedFrame == Time.frameCount;

    public void Show(string header, string yes, string no, Action onYes, Action onNo, Action onClose)
    {
        // Delegate combination: onClose runs after onNo when the answer is No or cancel, and a
        // null onNo leaves only onClose.
        SetData(header, yes, no, onYes, onNo + onClose);
    }

    public void SetData(string header, string yes, string no, Action onYes = null, Action onNo = null, string message = null)
    {
        HeaderText.text = Localization.Strings.Get(header);
        MessageText.text = message == null ? "" : Localization.Strings.Get(message);
        YesText.text = Localization.Strings.Get(yes);
        // A null label leaves No empty, and Update then treats the popup as having one button.
        NoText.text = no == null ? "" : Localization.Strings.Get(no);
        yesAction = onYes;
        noAction = onNo;
        yesSelected = true;
        open = true;
        openedFrame = Time.frameCount;
        gameObject.SetActive(true);
        Highlight();
    }

    void Update()
    {
        if (!open || openedFrame == Time.frameCount) return;
        if (MenuInput.Pressed(KeyCode.UpArrow, ActionIndex.Up) || MenuInput.Pressed(KeyCode.DownArrow, ActionIndex.Down))
        {
            // Both arrows toggle, but an empty No pins the choice to Yes: !true || true stays
            // true.
            yesSelected = !yesSelected || NoText.text == "";
            Highlight();
        }
        else if (MenuInput.Pressed(KeyCode.Return, ActionIndex.Confirm))
            Close(yesSelected ? yesAction : noAction);
        else if (MenuInput.Pressed(KeyCode.Escape, ActionIndex.Cancel))
            Close(noAction);
    }

    void Highlight()
    {
        YesText.color = yesSelected ? SelectedColor : Color.white;
        NoText.color = yesSelected ? Color.white : SelectedColor;
    }

    void Close(Action action)
    {
        // State is cleared before the action runs, so an action that opens another popup through
        // SetData is not undone by this method.
        open = false;
        closedFrame = Time.frameCount;
        gameObject.SetActive(false);
        action?.Invoke();
    }
}

/// <summary>Fades a group of UI texts in and out.</summary>
public class CanvasFader : MonoBehaviour
{
    public TextMeshProUGUI[] Texts = new TextMeshProUGUI[0];
    public float FadeSeconds = 0.25f;
    public float ShowSeconds = 2f;
    /// <summary>
    /// shownFor counts unscaled seconds toward ShowSeconds and only matters while hideAfterDelay is
    /// set.
    /// </summary>
    float alpha = 1f, target = 1f, shownFor;
    bool hideAfterDelay;

    public bool IsVisible => alpha > 0f;

    /// <summary>The texts show when their object does.</summary>
    void OnEnable()
    {
        SetAlpha(1f);
    }

    public void SetAlpha(float value)
    {
        // Jumps without a fade, and because target now equals alpha, any fade in progress stops.
        alpha = target = value;
        Apply();
    }

    public void FadeToAlpha(float value)
    {
        target = value;
        hideAfterDelay = false;
    }

    public void FadeIn()
    {
        FadeToAlpha(1f);
        shownFor = 0f;
    }

    /// <summary>Fades out, at once or after the texts have shown for a while.</summary>
    public void FadeOut(bool afterDelay)
    {
        if (afterDelay)
        {
            // Nothing fades yet; Update starts the fade once shownFor reaches ShowSeconds.
            hideAfterDelay = true;
            shownFor = 0f;
        }
        else FadeToAlpha(0f);
    }

    public void RestartTimer()
    {
        shownFor = 0f;
    }

    void Update()
    {
        // Unscaled time keeps this running during a pause at timeScale 0. With ShowSeconds 2 the
        // hide starts after 2 s, and FadeToAlpha clears hideAfterDelay, so it fires only once.
        if (hideAfterDelay && (shownFor += Time.unscaledDeltaTime) >= ShowSeconds)
            FadeToAlpha(0f);
        // The rate is 1/FadeSeconds per second: at 0.25 s that is 4 per second, so a full fade
        // takes a quarter second at any frame rate.
        alpha = Mathf.MoveTowards(alpha, target, Time.unscaledDeltaTime / FadeSeconds);
        Apply();
    }

    void Apply()
    {
        foreach (TextMeshProUGUI text in Texts)
        {
            // Color is a struct, so a copy is edited and written back, and each text keeps its own
            // RGB.
            Color color = text.color;
            color.a = alpha;
            text.color = color;
        }
    }
}

/// <summary>The name and artist of the playing song.</summary>
public class SongDetails : MonoBehaviour
{
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI ArtistText;

    void OnEnable()
    {
        Show();
    }

    public void Refresh()
    {
        SongEntry song = GlobalVariables.Instance.CurrentSong;
        NameText.text = song.Name_StrippedTags;
        ArtistText.text = song.Artist;
    }

    public void Show()
    {
        Refresh();
        NameText.enabled = ArtistText.enabled = true;
    }

    public void Hide()
    {
        // Only the text components turn off, and Refresh still updates the hidden texts.
        NameText.enabled = ArtistText.enabled = false;
    }
}

/// <summary>The settings screen, opened from the main menu and the pause menu: every registered setting with its
/// value, then Calibration, which loads the Calibration scene; left and right change the selected setting, back saves
/// settings.ini and returns.</summary>
public class InGameSettingsMenu : BaseMenu
{
    public GameObject ReturnTo;

    /// <summary>
    /// The enumeration order is the row order: row i is the i-th IntSetting, which Change relies on
    /// through ElementAt.
    /// </summary>
    public static IEnumerable<StrikeCore.IntSetting> IntSettings => StrikeCore.Settings.Registered.OfType<StrikeCore.IntSetting>();

    protected override void OnEnable()
    {
        ShowValues();
        base.OnEnable();
    }

    void ShowValues()
    {
        menuStrings = IntSettings.Select(setting => setting.Name + ": " + setting.CurrentValue).Append("Calibration").ToArray();
    }

    public override void SeekForward() => Change(1);

    public override void SeekBackward() => Change(-1);

    void Change(int step)
    {
        if (SelectedOption == "Calibration") return;
        IntSettings.ElementAt(selectedIndex).CurrentValue += step;
        ShowValues();
        // The rows were rebuilt, and selecting the same index again keeps the cursor on the
        // changed setting.
        SelectOption(selectedIndex, true);
    }

    public override void HandleSelection()
    {
        if (SelectedOption != "Calibration") return;
        BassAudioManager.Instance.ResetSong();
        FadeBehaviour.Instance.LoadScene("Calibration", 0f);
    }

    public override void OnResume()
    {
        // Settings reach disk only when the screen is left with back, not on each change.
        StrikeCore.Settings.Save(GlobalVariables.SettingsPath);
        BassAudioManager.Instance.PlayMenuSound(SoundEffectType.UICancel);
        gameObject.SetActive(false);
        ReturnTo.SetActive(true);
    }
}

/// <summary>The song settings screen opened from the pause menu: the song speed, 50 to 100 % in steps of 5 by left and right;
/// a change makes the pause menu ask for a restart; back returns to the pause menu.</summary>
public class SongSettingsMenu : BaseMenu
{
    public PauseMenu PauseMenu;

    protected override void OnEnable()
    {
        ShowValues();
        base.OnEnable();
    }

    void ShowValues()
    {
        menuStrings = new[] { "Song Speed: " + GameOptions.SongSpeed.CurrentValue + "%" };
    }

    public override void SeekForward() => Change(5);

    public override void SeekBackward() => Change(-5);

    void Change(int step)
    {
        // 100 + 5 = 105 clamps back to 100, which equals the current value, so nothing changes and
        // SettingsChanged is not set.
        int speed = Mathf.Clamp(GameOptions.SongSpeed.CurrentValue + step, 50, 100);
        if (speed == GameOptions.SongSpeed.CurrentValue) return;
        GameOptions.SongSpeed.CurrentValue = speed;
        PauseMenu.SettingsChanged = true;
        ShowValues();
        SelectOption(selectedIndex, true);
    }

    /// <summary>
    /// Confirm does nothing here; the only row changes with left and right.
    /// </summary>
    public override void HandleSelection()
    {
    }

    public override void OnResume()
    {
        BassAudioManager.Instance.PlayMenuSound(SoundEffectType.UICancel);
        gameObject.SetActive(false);
        PauseMenu.gameObject.SetActive(true);
    }
}

/// <summary>Practice: the chart's sections (the pause menu's New Section). Confirm practises the chosen section, from its start to the
/// next section; back returns to the pause menu.</summary>
public class PracticeSectionMenu : BaseMenu
{
    public GameManager Game;
    public PauseMenu PauseMenu;
    List<SectionMarker> sections;

    protected override void OnEnable()
    {
        sections = Game.Chart.Sections.FindAll(section => section.Name != "_endofsong");
        menuStrings = sections.Select(section => section.Name).ToArray();
        base.OnEnable();
    }

    public override void HandleSelection()
    {
        // The filtered list holds the chart's own marker objects, so IndexOf finds the choice in
        // the full list, where _endofsong remains. With Intro, Verse, _endofsong, choosing Verse
        // gives next 2, so practice ends at _endofsong's tick; with no later marker the end tick
        // is 0.
        int next = Game.Chart.Sections.IndexOf(sections[selectedIndex]) + 1;
        Game.PracticeStartTick = sections[selectedIndex].Tick;
        Game.PracticeEndTick = next < Game.Chart.Sections.Count ? Game.Chart.Sections[next].Tick : 0u;
        Game.APositionTick = Game.BPositionTick = 0u;
        gameObject.SetActive(false);
        Game.ResetPracticeState();
        Game.SeekToPracticeStart();
    }

    public override void OnResume()
    {
        BassAudioManager.Instance.PlayMenuSound(SoundEffectType.UICancel);
        gameObject.SetActive(false);
        // Turning it off and then on makes Unity run the pause menu's OnDisable and OnEnable
        // again, so it rebuilds as if freshly opened.
        PauseMenu.gameObject.SetActive(false);
        PauseMenu.gameObject.SetActive(true);
    }
}

/// <summary>The black fade between scenes.</summary>
public class FadeBehaviour : MonoBehaviour
{
    public static FadeBehaviour Instance;
    public bool IsFading { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    public void LoadScene(string scene, float delay)
    {
        StartCoroutine(FadeAndLoad(scene, delay));
    }

    public void FadeOut()
    {
        IsFading = false;
    }

    IEnumerator FadeAndLoad(string scene, float delay)
    {
        IsFading = true;
        // The wait uses real time, so the delay elapses even while timeScale is 0.
        yield return new WaitForSecondsRealtime(delay);
        // Reset before loading so the new scene does not start paused.
        Time.timeScale = 1f;
        SceneManager.LoadScene(scene);
    }
}

/// <summary>The game's texts by key, from localization.ini in the data folder; a key without a text shows as itself.</summary>
public static class Localization
{
    public static readonly LocalizedStrings Strings = new LocalizedStrings();
}

public class LocalizedStrings
{
    Dictionary<string, string> texts;

    public string Get(string key)
    {
        // The file is read on the first lookup. If it is missing, the table stays empty but
        // non-null, so it is not read again.
        if (texts == null) Load();
        return texts.TryGetValue(key, out string text) ? text : key;
    }

    void Load()
    {
        texts = new Dictionary<string, string>();
        string path = Path.Combine(Application.dataPath, "localization.ini");
        if (!File.Exists(path)) return;
        foreach (string line in File.ReadAllLines(path))
        {
            int eq = line.IndexOf('=');
            // Splits at the first '=', so values may contain '='. Lines without one or starting
            // with one are skipped, later duplicates win, and a literal backslash-n becomes a line
            // break: 'title = Hi\nthere' maps 'title' to Hi, a newline, then there.
            if (eq > 0) texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
        }
    }
}
