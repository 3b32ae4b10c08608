/*
 * Tracks one player's hit percentage through each solo section, then shows a rating message and
 * the bonus points earned. BeginSolo, or ResetSolo for a remote player, resets the counters and
 * starts a coroutine that animates the percentage text until the solo ends. UpdateDisplay runs
 * once per hit to advance the count and redraw. EndSolo scores the solo, picks a message, adds the
 * bonus to Player.SoloScore and advances soloIndex, after which the coroutine shows the message
 * and the points before hiding the HUD. When online, a local counter sends its state through
 * Effects, and a remote counter is driven by ApplyStatus.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using Random = UnityEngine.Random;

public class SoloCounter : MonoBehaviour
{
    public GameManager Game;

    [SerializeField]
    Text textObject;
    RectTransform textRect;
    [SerializeField]
    Image Solo_HUD;
    public BasePlayer Player;
    public System.Collections.Generic.List<FretTiming> Phrases;
    [HideInInspector]
    public int Percent;

    int noteCount, count;
    int lastpercentage;
    int soloIndex;
    float soloEndTime;
    bool updateRectScale;
    bool sendUpdates;
    Vector2 textRectScale;
    Coroutine HideRoutine;
    string playSolo;
    int soloScore;
    static string[] solomessages;
    [HideInInspector]
    public GameplayPlayerSync Effects;

    public void LoadTrackPhrases(ChartData chart)
    {
        if (!Player.Input.IsRemote)
        {
            // Pro drums use the plain drum solo sections. A remote player gets no phrases, since
            // its progress comes from packets.
            Phrases = ChartProcessor.BuildSoloSections(chart, Player.Notes, Player.Input.Profile.ChartInstrument == ChartData.Instrument.ProDrums ? ChartData.Instrument.Drums : Player.Input.Profile.ChartInstrument, Player.Input.Profile.Difficulty);
        }
    }

    void GetAltSolomessages()
    {
        if (solomessages != null)
        {
            return;
        }
        // Indices 0 to 6 are the percentage tiers chosen in EndSolo, 7 is the one-note-short
        // message, and 8 is a template whose %points% is replaced by the score.
        solomessages = new string[9];

        solomessages[0] = Localization.Strings.Get("Perfect Solo!");
        solomessages[1] = Localization.Strings.Get("Awesome Solo!");
        solomessages[2] = Localization.Strings.Get("Great Solo!");
        solomessages[3] = Localization.Strings.Get("Good Solo!");
        solomessages[4] = Localization.Strings.Get("Solid Solo!");
        solomessages[5] = Localization.Strings.Get("Okay Solo...");
        solomessages[6] = Localization.Strings.Get("Messy Solo...");
        solomessages[7] = Localization.Strings.Get("Awesome Choke!");
        solomessages[8] = Localization.Strings.Get("soloPointsText");
    }

    void Awake()
    {
        Solo_HUD.enabled = false;
        textObject.text = "";
        textRect = textObject.rectTransform;
        UnityEngine.Random.InitState(UnityEngine.Time.frameCount + (int)(UnityEngine.Time.time * 1000));
        GetAltSolomessages();
    }

    public void UpdateDisplay()
    {
        if (soloInactive)
        {
            return;
        }
        if (!Player.Input.IsRemote)
        {
            // The count is clamped to noteCount, and the percentage is truncated: 7 of 8 notes
            // gives 87.5, shown as 87.
            count = Mathf.Clamp(count + 1, 0, noteCount);
            Percent = (int)(((float)count / (float)noteCount) * 100);
        }

        // An unchanged percentage is not redrawn. Setting lastpercentage to -1 forces the first
        // draw.
        if (Percent == lastpercentage)
        {
            return;
        }
        textObject.text = (Percent.ToString() + "%");
        lastpercentage = Percent;

        updateRectScale = true;
        // The text pops to 0.85 and shrinks back in ShowSoloRoutine.
        textRectScale.x = textRectScale.y = 0.85f;

        if (sendUpdates)
        {
            Effects.SendGameplayStateUpdate(Percent, false, 0, 0, 0f);
        }
    }

    /// <summary>
    /// Ожидание отображения соло
    /// </summary>
    IEnumerator ShowSoloRoutine()
    {
        // The loop runs while the solo is active or the song has not reached soloEndTime.
        // ResetSolo sets that time to 0, so for a remote player only the inactive flag matters.
        // The scale drops 0.04 every 0.032 s, so from 0.85 the fourth step reaches 0.69 and is
        // clamped to 0.7.
        while (!soloInactive || Game.SongTime < soloEndTime)
        {
            if (updateRectScale)
            {
                textRectScale.x -= 0.04f;
                textRectScale.y -= 0.04f;
                if (textRectScale.x < 0.7)
                {
                    textRectScale.x = 0.7f;
                    textRectScale.y = 0.7f;
                    updateRectScale = false;
                }
                textRect.localScale = textRectScale;
            }
            yield return wait;
        }
        yield return null;
        textObject.text = playSolo;
        yield return waitLong;
        textObject.text = solomessages[8].Replace("%points%", String.Format("{0}", soloScore));
        yield return waitLong;
        Solo_HUD.enabled = false;
        textObject.text = "";
    }

    public void BeginSolo()
    {
        Solo_HUD.enabled = true;
        soloInactive = false;
        // Starting at -1 lets the UpdateDisplay call below bring the count to 0 and show 0%.
        count = -1;
        Percent = 0;
        lastpercentage = -1;
        // soloIndex selects the current phrase and advances only in EndSolo, so solos must end in
        // order.
        noteCount = Phrases[soloIndex].NoteCount;
        soloEndTime = Phrases[soloIndex].EndTime;
        UpdateDisplay();
        if (HideRoutine != null)
        {
            StopCoroutine(HideRoutine);
        }
        HideRoutine = StartCoroutine(ShowSoloRoutine());
    }

    bool soloInactive = true;

    Vector2 defaultScale = new Vector2(0.7f, 0.7f);

    WaitForSeconds wait = new WaitForSeconds(0.032f);

    WaitForSeconds waitLong = new WaitForSeconds(1.5f);

    public void ResetSolo()
    {
        // Remote counters stay hidden when the option is set.
        if (CHNetManager.Instance.IsOnline && Player.Input.IsRemote && GameOptions.HideRemoteSoloCounter)
        {
            return;
        }
        Solo_HUD.enabled = true;
        soloInactive = false;
        lastpercentage = -1;
        count = 0;
        Percent = 0;
        soloEndTime = 0;
        if (HideRoutine != null)
        {
            StopCoroutine(HideRoutine);
        }
        HideRoutine = StartCoroutine(ShowSoloRoutine());
    }

    public void EndSolo()
    {
        soloInactive = true;
        soloIndex++;
        if (Percent >= 50)
        {
            // Points scale with the share above half. With 90 of 100 notes hit, 90 × (0.9 − 0.5) ×
            // 2 × 10 = 720, times 10 gives 7200. Below 60%, the else branch sets the score back to
            // 0.
            soloScore = (int)(count * ((float)count / (float)noteCount - 0.5f) * 2 * 10) * 10;
        }
        else
        {
            soloScore = 0;
        }
        if (Percent == 100)
        {
            playSolo = solomessages[0];
        }
        else if (Percent >= 95)
        {
            playSolo = solomessages[1];
        }
        else if (Percent >= 90)
        {
            playSolo = solomessages[2];
        }
        else if (Percent >= 80)
        {
            playSolo = solomessages[3];
        }
        else if (Percent >= 70)
        {
            playSolo = solomessages[4];
        }
        else if (Percent >= 60)
        {
            playSolo = solomessages[5];
        }
        else
        {
            soloScore = 0;
            playSolo = solomessages[6];
        }
        // Hitting all but one note replaces the tier message. With 99 of 100 notes, the score
        // stays that of the 95% tier.
        if (count == noteCount-1)
        {
            playSolo = solomessages[7];
        }

        Player.SoloScore += soloScore;
        if (sendUpdates)
        {
            Effects.SendGameplayStateUpdate(Percent, true, count, noteCount, soloEndTime);
        }

        textRect.localScale = defaultScale;
    }

    void Start()
    {
        if (CHNetManager.Instance.IsOnline && !Player.Input.IsRemote)
        {
            sendUpdates = true;
            Effects = (GameplayPlayerSync)OnlineLobbyMenu.Instance.GetBehaviour(GameStateType.Gameplay);
        }
        // A longer-than-default highway moves the counter to the "Solo Move" placement.
        if ((int)Player.Input.Profile.highwayLength > Player.Input.Profile.highwayLength.DefaultValue)
        {
            RectTransform soloMove = transform.parent.Find("Solo Move").GetComponent<RectTransform>();
            transform.localPosition = soloMove.localPosition;
            transform.localScale = soloMove.localScale;
        }
    }

    public void ApplyStatus(GameplayUpdatePacket packet)
    {
        // A packet can arrive before any start, so the display is started here. The percentage
        // comes from the packet, since a remote UpdateDisplay does no counting.
        if (soloInactive)
        {
            ResetSolo();
        }
        Percent = packet.Percent;
        UpdateDisplay();
        if (!packet.SoloFinished)
        {
            return;
        }
        // The sender's final counts are copied in so that EndSolo scores this solo the same way on
        // both ends.
        count = packet.NotesHit;
        noteCount = packet.NoteTotal;
        soloEndTime = packet.SoloEndTime;
        EndSolo();
    }

    /// <summary>
    /// Resetting the index makes the next BeginSolo use the first phrase again.
    /// </summary>
    public void Reset()
    {
        if (HideRoutine != null)
        {
            StopCoroutine(HideRoutine);
        }
        Solo_HUD.enabled = false;
        textObject.text = "";
        soloIndex = 0;
    }
}
