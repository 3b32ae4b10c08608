using System.Collections.Generic;
using TMPro;
using UnityEngine;

public enum CalibrationStage
{
    Intro,
    Audio,
    AudioFinished,
    Video,
    VideoFinished
}

/// <summary>A click of the calibration chart, and the press that answered it.</summary>
public class LatencySample
{
    public double Time;
    public float HitTime;
    public bool Hit;
}

public static class LatencyStatistics
{
    /// <summary>The mean of press time less click time over the answered clicks, in seconds.</summary>
    public static double MeanOffset(List<LatencySample> samples)
    {
        double sum = 0;
        int count = 0;
        foreach (LatencySample sample in samples)
        {
            if (!sample.Hit) continue;
            sum += sample.HitTime - sample.Time;
            count++;
        }
        // With no answered click the mean is 0, not a division by zero.
        return count == 0 ? 0 : sum / count;
    }
}

/// <summary>The click track of the audio calibration, on the audio clock.</summary>
public static class AudioSync
{
    static List<LatencySample> clicks = new List<LatencySample>();
    static float startTime;
    static bool playing;
    static int nextClick;

    public static void SetClickList(List<LatencySample> samples)
    {
        // The caller's list is kept as is, so changes to it show up in later clicks.
        clicks = samples;
    }

    public static void PlayClicks()
    {
        startTime = Time.realtimeSinceStartup;
        playing = true;
        nextClick = 0;
    }

    public static void StopClicks()
    {
        playing = false;
    }

    /// <summary>Seconds since the clicks started; the clicks due by then are played.</summary>
    public static double GetAudioTimeSeconds()
    {
        // While stopped the clock reads 0, and no clicks are played.
        if (!playing) return 0;
        double time = Time.realtimeSinceStartup - startTime;
        // Plays every click that has come due since the last call, so one late frame can play
        // several at once. nextClick only goes back to 0 in PlayClicks.
        while (nextClick < clicks.Count && clicks[nextClick].Time <= time)
        {
            nextClick++;
            BassAudioManager.Instance.PlaySoundEffect(SoundEffectType.UIScrollUp);
        }
        return time;
    }
}

/// <summary>The spread of the latency presses.</summary>
public class LatencySpreadDisplay : MonoBehaviour
{
    public TextMeshProUGUI SpreadText;

    public void Reset()
    {
        SpreadText.text = "";
    }

    public void PlotLatency(float latency)
    {
        // The latency is in seconds and shown in whole milliseconds, so 0.0234 shows as 23 ms.
        SpreadText.text = string.Format("{0} ms", Mathf.RoundToInt(latency * 1000f));
    }
}

/// <summary>The flashing note of the video calibration, shown at each click time.</summary>
public class CalVideoRenderer : MonoBehaviour
{
    public SpriteRenderer Flash;
    public float FlashSeconds = 0.05f;
    public int CurrentIndex { get; private set; }
    Calibrator calibrator;

    void Awake()
    {
        calibrator = GetComponent<Calibrator>();
    }

    public void Reset()
    {
        CurrentIndex = 0;
        Flash.enabled = false;
    }

    public void UpdateVisuals()
    {
        List<LatencySample> samples = calibrator.Samples;
        float now = calibrator.CurrentTime;
        // Skips clicks more than half a second old but never passes the last sample. At least one
        // sample is needed, since samples[CurrentIndex] is read below.
        while (CurrentIndex < samples.Count - 1 && samples[CurrentIndex].Time < now - 0.5)
            CurrentIndex++;
        double distance = now - samples[CurrentIndex].Time;
        // Lit only from the click time until FlashSeconds after it, never before the click.
        Flash.enabled = distance >= 0 && distance < FlashSeconds;
    }
}
