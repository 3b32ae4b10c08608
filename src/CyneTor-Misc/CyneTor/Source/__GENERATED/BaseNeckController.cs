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
}
