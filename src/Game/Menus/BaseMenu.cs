/*
 * Drives a vertical menu whose options are localisation keys, shown through TextMeshPro labels
 * with matching background images. Each frame, Update reads at most one input from the keyboard or
 * any player's controller through MenuInput, then dispatches it to a virtual method. By default,
 * left and right behave like up and down, and confirm and cancel only play sounds, so subclasses
 * override these. Every change of selection goes through SelectOption, then RefreshOptions, then
 * SetPauseSeekState.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A vertical list of options driven by the keyboard or any joined player's controller.</summary>
public class BaseMenu : MonoBehaviour
{
    public static bool upsideDown;

    /// <summary>
    /// These are localisation keys, not display text. SelectedOption returns the key itself.
    /// </summary>
    [SerializeField]
    protected string[] menuStrings = new string[0];

    /// <summary>
    /// There may be more labels than options. The extra labels are disabled and blanked.
    /// </summary>
    [SerializeField]
    protected TextMeshProUGUI[] optionTexts = new TextMeshProUGUI[0];

    [SerializeField]
    protected Image[] backgroundObjects = new Image[0];

    public Color NormalColor = Color.white;
    public Color SelectedColor = Color.yellow;

    protected int selectedIndex;
    protected bool menuHidden;
    /// <summary>
    /// Starts at -1 so that it never matches a real frame before the first OnEnable.
    /// </summary>
    int enabledFrame = -1;

    /// <summary>
    /// Null whenever selectedIndex does not point at an option, for example when the list is empty.
    /// </summary>
    public string SelectedOption => selectedIndex < menuStrings.Length ? menuStrings[selectedIndex] : null;
    public int VisibleOptionCount => menuStrings.Length;

    protected virtual void Start()
    {
        SelectOption(0, false);
    }

    protected virtual void OnEnable()
    {
        enabledFrame = Time.frameCount;
        SetMenuHidden(false);
    }

    protected virtual void OnDisable()
    {
        // Only sets the flag. The labels are refreshed by the next OnEnable, which calls
        // SetMenuHidden(false).
        menuHidden = true;
    }

    protected virtual void Update()
    {
        // The key that opened the menu is not one of its own.
        if (menuHidden || enabledFrame == Time.frameCount) return;
        // Cancel is checked before the empty-list guard so that a menu without options can still
        // be closed. Every other key needs at least one option, because MoveUp and MoveDown take a
        // remainder by the option count.
        if (MenuInput.Pressed(KeyCode.Escape, ActionIndex.Cancel)) OnResume();
        else if (menuStrings.Length == 0) return;
        else if (MenuInput.Pressed(KeyCode.UpArrow, ActionIndex.Up)) MoveUp();
        else if (MenuInput.Pressed(KeyCode.DownArrow, ActionIndex.Down)) MoveDown();
        else if (MenuInput.Pressed(KeyCode.LeftArrow, ActionIndex.Left)) SeekBackward();
        else if (MenuInput.Pressed(KeyCode.RightArrow, ActionIndex.Right)) MoveRight();
        else if (MenuInput.Pressed(KeyCode.Return, ActionIndex.Confirm)) HandleSelection();
    }

    public virtual void MoveUp()
    {
        // Adding Length before subtracting keeps the value non-negative: with four options, moving
        // up from 0 gives (0+4-1)%4 = 3. The scroll-up sound is played here, and false is passed
        // so the scroll-down sound does not play as well.
        SelectOption((selectedIndex + menuStrings.Length - 1) % menuStrings.Length, false);
        BassAudioManager.Instance.PlayMenuSound(SoundEffectType.UIScrollUp);
    }

    public virtual void MoveDown()
    {
        // Passing true makes SetPauseSeekState play the scroll-down sound. With four options,
        // moving down from 3 wraps to 0.
        SelectOption((selectedIndex + 1) % menuStrings.Length, true);
    }

    public virtual void MoveRight()
    {
        // Right goes through SeekForward to MoveDown, and left goes through SeekBackward to
        // MoveUp. Overriding a Seek method therefore changes both the arrow key and its controller
        // action.
        SeekForward();
    }

    /// <summary>Left and right step through the options where a menu has nothing to seek.</summary>
    public virtual void SeekForward()
    {
        MoveDown();
    }

    public virtual void SeekBackward()
    {
        MoveUp();
    }

    public virtual void HandleSelection()
    {
        HandleMenuOption();
    }

    public virtual void HandleMenuOption()
    {
        BassAudioManager.Instance.PlayMenuSound(SoundEffectType.UIConfirm);
    }

    public virtual void OnResume()
    {
        // Cancel goes through OnResume to ExitNewsMode, which plays the cancel sound.
        ExitNewsMode();
    }

    public virtual void ExitNewsMode()
    {
        BassAudioManager.Instance.PlayMenuSound(SoundEffectType.UICancel);
    }

    public virtual void ResumeSelectedSong()
    {
        HandleSelection();
    }

    public virtual void ShowHostMenu()
    {
        RefreshOptions();
        SelectOption(0, true);
    }

    public void SelectOption(int index, bool playSound)
    {
        // No bounds check is done here. RefreshOptions resets an out-of-range index to 0.
        selectedIndex = index;
        RefreshOptions();
        SetPauseSeekState(playSound);
    }

    public void SelectOption(string option)
    {
        // An option that is not in the list leaves the selection as it was.
        int index = System.Array.IndexOf(menuStrings, option);
        if (index >= 0) SelectOption(index, false);
    }

    public void RefreshOptions()
    {
        // Handles a stale index left over after menuStrings was replaced with a shorter list.
        if (selectedIndex >= menuStrings.Length) selectedIndex = 0;
        for (int i = 0; i < optionTexts.Length; i++)
        {
            // Hidden labels still get their text and colour, so showing the menu again needs only
            // a refresh.
            optionTexts[i].enabled = !menuHidden && i < menuStrings.Length;
            optionTexts[i].text = i < menuStrings.Length ? Localization.Strings.Get(menuStrings[i]) : "";
            optionTexts[i].color = i == selectedIndex ? SelectedColor : NormalColor;
        }
        UpdateBackgroundVisibility();
    }

    /// <summary>Shows or hides the menu's options, and its object with them when asked.</summary>
    protected void SetObjectState(bool visible, bool keepObject)
    {
        SetMenuHidden(!visible);
        // Deactivating the object also runs OnDisable, and reactivating it runs OnEnable, which
        // skips input for that frame.
        if (!keepObject) gameObject.SetActive(visible);
    }

    public void ResetMenu()
    {
        selectedIndex = 0;
        RefreshOptions();
    }

    public void SetMenuHidden(bool hidden)
    {
        menuHidden = hidden;
        RefreshOptions();
    }

    protected virtual void UpdateBackgroundVisibility()
    {
        for (int i = 0; i < backgroundObjects.Length; i++)
            backgroundObjects[i].color = i == selectedIndex ? SelectedColor : NormalColor;
    }

    protected virtual void SetPauseSeekState(bool playSound = true)
    {
        if (playSound)
            BassAudioManager.Instance.PlayMenuSound(SoundEffectType.UIScrollDown);
    }

    protected virtual void SetSeekStateOnHide(bool playSound = true)
    {
        SetPauseSeekState(playSound);
    }
}

/// <summary>The controller actions by Rewired action id.</summary>
public enum ActionIndex
{
    Confirm = 0,
    Cancel = 1,
    ButtonY = 2,
    Left = 3,
    Right = 4,
    Up = 5,
    ButtonX = 6,
    /// <summary>
    /// Each value is cast to int and passed to GetButtonDown, so changing a value changes which
    /// Rewired action is read.
    /// </summary>
    Down = 14
}

public static class MenuInput
{
    /// <summary>Whether the key, or the action on any joined player's controller, went down this frame.</summary>
    public static bool Pressed(KeyCode key, ActionIndex action)
    {
        // Keys always count. Controllers count only while menu input is enabled.
        if (Input.GetKeyDown(key)) return true;
        if (!GlobalVariables.Controllers.MenuInputEnabled) return false;
        foreach (PlayerControl player in GlobalVariables.Instance.Players)
            if (player.RewiredPlayer?.GetButtonDown((int)action) == true) return true;
        return false;
    }
}
