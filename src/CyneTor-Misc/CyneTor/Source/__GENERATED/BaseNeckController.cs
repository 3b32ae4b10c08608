using System.Collections;
using UnityEngine;

public abstract class BaseNeckController : MonoBehaviour, IFretListener {
    protected ushort MaxAngle = 128;

    public BaseFretAnimator[] FretAnimators;

    public Animator[] SpriteAnimators;

    public Animator[] HeadAnimators;

    public GameObject[] ToggleObjects;

    private NoteColorPalette currentState;

    public NoteColorPalette CurrentState {
        get {
            return this.currentState;
        }
        set {
            this.currentState = value;
        }
    }

    public abstract void EnableRemapOnReset();

    public abstract void HandleNoteEvent(Note note, bool isHit, bool isSustain);

    public abstract void ApplyUpperFrets(ushort pressedFretMask);

    public abstract void OnSustainChanged(ushort sustainMask);

    public abstract void ClearPendingNotes();

    public virtual void Initialize() {
        base.StartCoroutine(this.CreateNeckRoutine());
        BasePlayer component = base.gameObject.GetComponent<BasePlayer>();
        if (!(bool)component.Input.Profile.isBot && (bool)GameOptions.ShowSpriteAnimations) {
            return;
        }
        this.HideSpriteAnimators();
    }

    protected abstract IEnumerator CreateNeckRoutine();

    public virtual void HideSpriteAnimators() {
        Animator[] array = this.SpriteAnimators;
        foreach (Animator animator in array) {
            animator.GetComponent<SpriteRenderer>().enabled = false;
        }
    }

    public abstract void HideAllNotes();

    public virtual void HideToggleObjects() {
        GameObject[] array = this.ToggleObjects;
        foreach (GameObject gameObject in array) {
            gameObject.SetActive(false);
        }
    }

    public abstract void HandleOpenHitToggle(bool enabled);

    public NoteColorPalette ColorPalette {
        get => CurrentState;
        set => CurrentState = value;
    }

    // The hooks of the three neck kinds: each kind overrides its own, the others fall back on the
    // members every kind has.
    public virtual void OnNoteStateChanged(Note note, bool animateSprites, bool highlighted) => HandleNoteEvent(note, animateSprites, highlighted);

    public virtual void OnSpecialNoteStateChanged(Note note, bool animateSprites, bool highlighted) => HandleNoteEvent(note, animateSprites, highlighted);

    public virtual void ApplyFretInput(Note note, bool animateSprites, bool highlighted) => HandleNoteEvent(note, animateSprites, highlighted);

    public virtual void ApplyOpenStrum(Note note, bool animateSprites, bool highlighted) => HandleNoteEvent(note, animateSprites, highlighted);

    public virtual void ApplyHeldFrets(Note note, bool animateSprites, bool highlighted) => HandleNoteEvent(note, animateSprites, highlighted);

    public virtual void MirrorLowLanes() => EnableRemapOnReset();

    public virtual void MirrorHighLanes() => EnableRemapOnReset();

    public virtual void RotateAnimatorsDown() => EnableRemapOnReset();

    public virtual void RotateAnimatorsLeft() => EnableRemapOnReset();

    public virtual void RotateAnimatorsRight() => EnableRemapOnReset();

    public virtual void EnableRemap() => EnableRemapOnReset();

    public virtual void DisableRemap() => EnableRemapOnReset();

    public virtual void ShowLanes() => SetFretsActive(true);

    public virtual void ShowUpperLanes() => SetFretsActive(true);

    public virtual void ShowAllLanes() => SetFretsActive(true);

    public virtual void ShowInitialPose() => SetFretsActive(true);

    public virtual void ResetLeftLanes() => ClearPendingNotes();

    public virtual void ActivateLanes() => ClearPendingNotes();

    public virtual void SetLaneMaskCopy(ushort fretMask) => ApplyUpperFrets(fretMask);

    public virtual void ApplyLowerFrets(ushort fretMask) => ApplyUpperFrets(fretMask);

    protected virtual IEnumerator BlinkLanesRoutine() => CreateNeckRoutine();

    protected virtual IEnumerator BlinkLanesRoutineCopy() => CreateNeckRoutine();

    protected virtual IEnumerator ResumeBlinkLanesRoutine() => CreateNeckRoutine();

    protected virtual IEnumerator PulseRoutine() => CreateNeckRoutine();

    protected virtual IEnumerator StrobeRoutine() => CreateNeckRoutine();

    protected virtual IEnumerator SustainPulseRoutine() => CreateNeckRoutine();

    protected virtual IEnumerator CreateSustainRoutine() => CreateNeckRoutine();

    protected virtual IEnumerator CreateHitRoutine() => CreateNeckRoutine();

    protected virtual IEnumerator CreateIdleRoutine() => CreateNeckRoutine();

    public void HideFretboard() {
        HideSpriteAnimators();
        SetFretsActive(false);
    }

    void SetFretsActive(bool active) {
        foreach (BaseFretAnimator fret in this.FretAnimators) {
            fret.gameObject.SetActive(active);
        }
    }
}
