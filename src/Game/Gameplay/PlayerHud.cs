using System.Collections.Generic;
using UnityEngine;

/// <summary>The combo counter and multiplier ring of a player.</summary>
public class ComboColor : MonoBehaviour
{
    public SpriteFont Counter;
    public SpriteRenderer Ring;
    /// <summary>x1 to x8, by the player's multiplier.</summary>
    public Sprite[] MultiplierSprites;
    public BasePlayer Player;
    public Color StarPowerColor = new Color(0f, 1f, 1f);

    public void SetCombo(int combo)
    {
        Counter.SetNumericValue(combo);
    }

    void LateUpdate()
    {
        Ring.sprite = MultiplierSprites[Player.ScoreMultiplier - 1];
    }

    public void StartStarPower()
    {
        Ring.color = StarPowerColor;
    }

    public void EndStarPower()
    {
        Ring.color = Color.white;
    }
}

/// <summary>The rock meter: the player's health, from 0 (failing) to 1.</summary>
public class HealthContainer : MonoBehaviour
{
    public Transform Needle;
    public float NeedleTravel = 1f;
    public float Health { get; private set; }

    public void SetHealth(float health)
    {
        Health = Mathf.Clamp01(health);
        Needle.localPosition = new Vector3(NeedleTravel * (Health - 0.5f), Needle.localPosition.y, Needle.localPosition.z);
    }
}

/// <summary>The star power bar.</summary>
public class SPBar : MonoBehaviour
{
    public Transform Fill;
    public SpriteRenderer FillRenderer;
    public Color ActiveColor = new Color(0f, 1f, 1f);
    public Color InactiveColor = new Color(0f, 0.6f, 1f);

    public void SetValue(float value, bool active)
    {
        Fill.localScale = new Vector3(Mathf.Clamp01(value), 1f, 1f);
        FillRenderer.color = active ? ActiveColor : InactiveColor;
    }
}

/// <summary>The glow on the neck while star power is active.</summary>
public class SpNeckRenderer : MonoBehaviour
{
    public SpriteRenderer Glow;

    public void Show()
    {
        Glow.enabled = true;
    }

    public void Hide()
    {
        Glow.enabled = false;
    }
}

/// <summary>The Brutal modifier: each miss fades the highway a step, each hit brings it back a step.</summary>
public class BrutalFader : MonoBehaviour
{
    public SpriteRenderer[] Targets;
    public int MaxSteps = 10;
    public bool IsReady { get; private set; }
    public int Step { get; private set; }

    public void Arm()
    {
        IsReady = true;
    }

    public void StepUp()
    {
        if (!IsReady || Step >= MaxSteps) return;
        Step++;
        Apply();
    }

    public void StepDown()
    {
        if (!IsReady || Step == 0) return;
        Step--;
        Apply();
    }

    public void ResetFade()
    {
        Step = 0;
        Apply();
    }

    void Apply()
    {
        foreach (SpriteRenderer target in Targets)
        {
            Color color = target.color;
            color.a = 1f - (float)Step / MaxSteps;
            target.color = color;
        }
    }
}

/// <summary>Beats of the song, for the countdown.</summary>
public class ProgressTracker
{
    readonly GameManager game;

    public ProgressTracker(GameManager game)
    {
        this.game = game;
    }

    public int GetBeatIndex(Note note) => (int)(note.Tick / game.Chart.Resolution);

    public int CurrentBeat => (int)(game.CurrentTick / game.Chart.Resolution);
}

/// <summary>The high score shown beside the score.</summary>
public class HighScoreDisplay : MonoBehaviour
{
    public TMPro.TextMeshProUGUI Label;

    public void SetShown(bool shown)
    {
        Label.enabled = shown;
    }

    /// <summary>Shows the song's high score for the players' score key; none shows nothing.</summary>
    public void SetScore(int score)
    {
        Label.text = score > 0 ? "High Score: " + score : "";
    }
}

/// <summary>The practice mode list of the chosen song sections.</summary>
public class PracticeSectionDisplay : MonoBehaviour
{
    public TMPro.TextMeshProUGUI Label;

    public void LoadSections(List<SectionMarker> sections)
    {
        var names = new List<string>();
        foreach (SectionMarker section in sections)
            names.Add(section.Name);
        Label.text = string.Join("\n", names);
    }

    public void Clear()
    {
        Label.text = "";
    }
}
