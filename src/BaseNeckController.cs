/*
 * Abstract Unity component that supplies the shared setup and hiding logic for a player's neck
 * display. Subclasses supply the neck-building coroutine and note handling. Initialize starts that
 * coroutine and then decides whether sprite animations stay visible. Most other hooks are empty
 * virtual methods or coroutines that end at once, so a subclass overrides only what it needs.
 */
using System.Collections;
using UnityEngine;

public abstract class BaseNeckController : MonoBehaviour, IFretListener {
    /// <summary>
    /// Fret mask held for subclasses; this class never reads or changes it.
    /// </summary>
    protected ushort LastPressedFrets = 128;

    public BaseFretAnimator[] FretAnimators;

    public Animator[] SpriteAnimators;

    public Animator[] HeadAnimators;

    public GameObject[] ToggleObjects;

    private NoteColorPalette colorPalette;

    public NoteColorPalette ColorPalette {
        get {
            return this.colorPalette;
        }
        set {
            this.colorPalette = value;
        }
    }

    public abstract void EnableRemapOnReset();

    public abstract void HandleNoteEvent(Note note, bool animateSprites, bool highlighted);

    public abstract void ApplyUpperFrets(ushort pressedFretMask);

    public abstract void OnSustainChanged(ushort sustainMask);

    public abstract void ClearPendingNotes();

    /// <summary>
    /// The coroutine is started before the visibility check, so the neck is built whatever the
    /// sprite choice. The GameObject needs a BasePlayer with an input profile, or the lookup fails.
    /// Sprites stay visible only for a human player with ShowSpriteAnimations on. A bot, or a human
    /// with the option off, reaches HideSpriteAnimators.
    /// </summary>
    public virtual void Initialize() {
        base.StartCoroutine(this.CreateNeckRoutine());
        BasePlayer player = base.gameObject.GetComponent<BasePlayer>();
        if (!player.Input.Profile.isBot && GameOptions.ShowSpriteAnimations) {
            return;
        }
        this.HideSpriteAnimators();
    }

    protected abstract IEnumerator CreateNeckRoutine();

    /// <summary>
    /// Disables only each SpriteRenderer, so the Animator keeps running unseen. Every entry must
    /// have a SpriteRenderer component.
    /// </summary>
    public virtual void HideSpriteAnimators() {
        foreach (Animator animator in this.SpriteAnimators) {
            animator.GetComponent<SpriteRenderer>().enabled = false;
        }
    }

    public abstract void HideAllNotes();

    /// <summary>
    /// Deactivates each GameObject in ToggleObjects.
    /// </summary>
    public virtual void HideToggleObjects() {
        foreach (GameObject gameObject in this.ToggleObjects) {
            gameObject.SetActive(false);
        }
    }

    public abstract void HandleOpenHitToggle(bool highlighted);

    /// <summary>
    /// Default no-op, so a subclass can ignore note state changes it does not use.
    /// </summary>
    public virtual void OnNoteStateChanged(Note note, bool animateSprites, bool highlighted) {
    }

    public virtual void OnSpecialNoteStateChanged(Note note, bool animateSprites, bool highlighted) {
    }

    public virtual void ApplyFretInput(Note note, bool animateSprites, bool highlighted) {
    }

    public virtual void ApplyOpenStrum(Note note, bool animateSprites, bool highlighted) {
    }

    public virtual void ApplyHeldFrets(Note note, bool animateSprites, bool highlighted) {
    }

    public virtual void MirrorLowLanes() {
    }

    public virtual void MirrorHighLanes() {
    }

    public virtual void RotateAnimatorsDown() {
    }

    public virtual void RotateAnimatorsLeft() {
    }

    public virtual void RotateAnimatorsRight() {
    }

    public virtual void EnableRemap() {
    }

    public virtual void DisableRemap() {
    }

    public virtual void ShowLanes() {
    }

    public virtual void ShowUpperLanes() {
    }

    public virtual void ShowAllLanes() {
    }

    public virtual void ShowInitialPose() {
    }

    public virtual void ResetLeftLanes() {
    }

    public virtual void ActivateLanes() {
    }

    public virtual void SetLaneMask(ushort fretMask) {
    }

    public virtual void ApplyLowerFrets(ushort fretMask) {
    }

    /// <summary>
    /// Default coroutines yield break, so starting one ends in the same frame.
    /// </summary>
    protected virtual IEnumerator BlinkLanesRoutine() {
        yield break;
    }

    protected virtual IEnumerator ResumeBlinkLanesRoutine() {
        yield break;
    }

    protected virtual IEnumerator PulseRoutine() {
        yield break;
    }

    protected virtual IEnumerator StrobeRoutine() {
        yield break;
    }

    protected virtual IEnumerator SustainPulseRoutine() {
        yield break;
    }

    protected virtual IEnumerator CreateSustainRoutine() {
        yield break;
    }

    protected virtual IEnumerator CreateHitRoutine() {
        yield break;
    }

    protected virtual IEnumerator CreateIdleRoutine() {
        yield break;
    }

    /// <summary>
    /// Calls the virtual HideSpriteAnimators, so a subclass override runs here too, and then
    /// deactivates each fret animator's GameObject.
    /// </summary>
    public void HideFretboard() {
        HideSpriteAnimators();
        foreach (BaseFretAnimator fret in this.FretAnimators) {
            fret.gameObject.SetActive(false);
        }
    }
}
