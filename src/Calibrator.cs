/*
 * Runs a two-pass latency calibration as a per-frame state machine. An intro waits for any button
 * from a controller marked InCalibrator. An audio pass then plays clicks against a fixed chart of
 * sample times, followed by a video pass driven through CalVideoRenderer, and finally the main
 * menu scene loads. During each pass Update advances CurrentTime from the realtime clock, and
 * CheckForPress matches a button press to the nearest unhit sample and plots its offset. When
 * CurrentTime passes the chart's end, the mean sample offset is turned into milliseconds and
 * stored in GameOptions.
 */
using System;
using System.Collections.Generic;
using StrikeCore;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class Calibrator : MonoBehaviour
{
    [SerializeField]
    private Transform strikeline;
    [SerializeField]
    private TextMeshProUGUI startText;
    [SerializeField]
    private LatencySpreadDisplay latencyGraph;

    private float _startTime;
    private float _lastButtonPressTime;

    private CalibrationStage _state;
    /// <summary>
    /// Chart of expected press times for the current pass; each Begin method replaces it with a
    /// fresh list, so hits from an earlier attempt are dropped.
    /// </summary>
    public List<LatencySample> Samples { get; private set; }
    private PlayerControl _controller;
    /// <summary>
    /// Only this controller's presses are scored by CheckForPress during a pass.
    /// </summary>
    private PlayerControl _calibratingOnController;
    /// <summary>
    /// Set when an audio pass begins; Update clears it once it has aligned _startTime to the audio
    /// clock.
    /// </summary>
    private bool _playingBuzz;
    /// <summary>
    /// Seconds after which a pass ends: last sample time plus one, which is 26.5 with the current
    /// chart.
    /// </summary>
    private double _musicLength;
    private CalVideoRenderer vr;

    private const double AudioCalBPM = 120;
    /// <summary>
    /// Subdivisions per bar, read by the chart generator from entry 0 up to entry 5.
    /// </summary>
    private static int[] divisorsForMusic = {4,4,4,4,4,4};

    public void BeginAudioCalibration(PlayerControl controller)
    {
        Samples = GenerateVisualCalibrationChart();
        // Both clocks start now; for the audio pass Update later shifts _startTime to match the
        // audio clock.
        _startTime = _lastButtonPressTime = Time.realtimeSinceStartup;
        _state = CalibrationStage.Audio;
        _calibratingOnController = controller;
        vr.Reset();
        _playingBuzz = true;
        latencyGraph.Reset();
        StartClicks();
    }

    private void Start()
    {
        GlobalVariables.Controllers.SetMenuInputEnabled(false);
        vr = GetComponent<CalVideoRenderer>();
        Samples = GenerateVisualCalibrationChart();
        // AudioSync is handed this first chart as its click list.
        AudioSync.SetClickList(Samples);
        _state = CalibrationStage.Intro;

        _musicLength = Samples[Samples.Count - 1].Time + 1;
    }
    public void BeginVideoCalibration(PlayerControl controller)
    {
        Samples = GenerateVisualCalibrationChart();
        _startTime = _lastButtonPressTime = Time.realtimeSinceStartup;
        _calibratingOnController = controller;
        _state = CalibrationStage.Video;
        vr.Reset();
        latencyGraph.Reset();
    }

    private void StartBuzz()
    {
        // Shows the whole number of beats (0.5 s each at 120 BPM) elapsed on the audio clock, so
        // 1.2 s shows 2. The text hides once more than four beats (2 s) have passed, which is when
        // the first sample falls.
        double audioTime = AudioSync.GetAudioTimeSeconds();
        double interval = 1 / (AudioCalBPM / 60);
        if (audioTime > 0)
        {
            startText.gameObject.SetActive(true);
            startText.text = $"<size=75>{(int) (audioTime / interval)}</size>";
        }

        if (audioTime > interval * 4)
        {
            startText.gameObject.SetActive(false);
        }
    }

    private void UpdateCurrentTime()
    {
        _lastButtonPressTime = Time.realtimeSinceStartup;
        // CurrentTime is measured from _startTime, so any shift of _startTime moves every later
        // press time too.
        CurrentTime = _lastButtonPressTime - _startTime;
    }

    private static List<LatencySample> GenerateVisualCalibrationChart()
    {
        var list = new List<LatencySample>();
        // One bar of four beats: 60 / 120 = 0.5 s per beat, times 4 = 2 s.
        double interval = 1.0 / (AudioCalBPM / 60) * 4;
        int divisorsIndex = 0;
        // The first sample sits one bar in, at 2 s, leaving a lead-in for the count.
        double time = interval;
        for (int i = 0; i < 12; i++)
        {
            int subdivisionsPerInterval = divisorsForMusic[divisorsIndex];
            double subinterval = interval / subdivisionsPerInterval;
            for (int j = 0; j < subdivisionsPerInterval; j++)
            {
                var newSample = new LatencySample();
                newSample.Time = time + j * subinterval;
                list.Add(newSample);
            }

            time += interval;
            // Moves to the next divisor after bars 2, 4, 6, 8 and 10, so the index ends at 5. With
            // every divisor at 4, the chart has 48 samples 0.5 s apart, from 2 s to 25.5 s.
            if (i > 0 && i % 2 == 0)
            {
                divisorsIndex++;

            }

        }

        return list;
    }

    public void StartClicks()
    {
        AudioSync.PlayClicks();
    }

    public void CheckForPress()
    {
        // Ignores presses more than half a second before the first sample or after the last, which
        // is outside 1.5 s to 26 s with the current chart.
        if (CurrentTime < Samples[0].Time - 0.5 || CurrentTime > Samples[Samples.Count - 1].Time + 0.5)
        {
            return;
        }

        var closest = GetClosestSample();
        var error = Math.Abs(CurrentTime - (float) closest.Time);
        // A sample scores only once, and only for a press within one second of it; the plotted
        // value is positive when the press was late.
        if (!closest.Hit && error < 1f && _calibratingOnController.RewiredPlayer.GetAnyButtonDown())
        {
            closest.HitTime = CurrentTime;
            closest.Hit = true;
            latencyGraph.PlotLatency((float) (CurrentTime - closest.Time));
        }
    }

    public LatencySample GetClosestSample()
    {
        LatencySample closest = null;
        var min = 100f;
        // Scans forward from the renderer's current index. Sample times ascend, so once the error
        // grows the nearest sample has been passed and the loop stops. On equal error the earlier
        // sample is kept, and null results if nothing lies within 100 s.
        foreach (var pressCandidate in Samples.EnumerateRange(vr.CurrentIndex, int.MaxValue))
        {
            var currentError = Math.Abs((float) pressCandidate.Time - CurrentTime);
            if (currentError < min)
            {
                min = currentError;
                closest = pressCandidate;
            }
            else if (currentError > min)
            {
                break;
            }
        }

        return closest;
    }

    private void Update()
    {
        PlayerControl controllerState;
        switch (_state)
        {
            case CalibrationStage.Intro:
                controllerState = AnyController();
                if (controllerState != null)
                {
                    BeginAudioCalibration(controllerState);
                    startText.gameObject.SetActive(false);
                }
                break;
            case CalibrationStage.Audio:
            {
                if (_playingBuzz)
                {
                    var audioTime = AudioSync.GetAudioTimeSeconds();
                    // Zero audio time means playback has not started, so the frame is skipped and
                    // alignment is retried next frame.
                    if (audioTime == 0)
                    {
                        return;
                    }

                    // Makes elapsed real time equal the current audio time. For example, if the
                    // pass started at real 10.0 and audio reads 0.05 at real 10.3, extra is 0.25
                    // and CurrentTime becomes 0.05.
                    var extra = Time.realtimeSinceStartup - _startTime - audioTime;
                    _startTime += (float) extra;
                    _playingBuzz = false;
                }

                StartBuzz();
                UpdateCurrentTime();
                CheckForPress();

                if (CurrentTime > _musicLength)
                    GoToAudioFinished();

                break;
            }
            case CalibrationStage.AudioFinished:
                controllerState = CancelButton();
                if (controllerState != null)
                {
                    BeginAudioCalibration(controllerState);
                    startText.gameObject.SetActive(false);
                    // Leaving here keeps one frame's cancel press from also being handled as a
                    // confirm.
                    break;
                }

                controllerState = ConfirmButton();
                if (controllerState != null)
                {
                    BeginVideoCalibration(controllerState);
                    startText.gameObject.SetActive(false);
                }

                break;

            case CalibrationStage.Video:
                UpdateCurrentTime();
                CheckForPress();
                if (CurrentTime > _musicLength)
                {
                    GoToVideoFinished();
                }

                // Visuals are updated after the press check, using the renderer state that
                // GetClosestSample just read.
                vr.UpdateVisuals();
                break;
            case CalibrationStage.VideoFinished:
                controllerState = CancelButton();
                if (controllerState != null)
                {
                    BeginVideoCalibration(controllerState);
                    startText.gameObject.SetActive(false);
                }

                controllerState = ConfirmButton();
                if (controllerState != null)
                {
                    GlobalVariables.Controllers.SetMenuInputEnabled(true);
                    SceneManager.LoadScene("Main Menu");
                }

                break;

        }
    }

    public float CurrentTime { get; private set; }

   
    /// <summary>
    /// Returns the first controller in the calibrator that pressed any button this frame, or null.
    /// </summary>
    private PlayerControl AnyController()
    {
        foreach (PlayerControl controllerState in GlobalVariables.Controllers.CurrentControllerStates)
        {
            if (controllerState.InCalibrator &&
                controllerState.RewiredPlayer.GetAnyButtonDown())
            {
                return controllerState;
            }
        }

        return null;
    }

     private void GoToVideoFinished()
    {
        startText.gameObject.SetActive(true);
        // Mean offset scaled to milliseconds and rounded up, so 0.0342 becomes 35.
        var latency = Mathf.CeilToInt((float) LatencyStatistics.MeanOffset(Samples) * 1000);
        GameOptions.VideoLatency.CurrentValue = latency;
        startText.text = $"Video Cal: {latency} ms\npress green to return to the main menu, or red to try again!";
        _state = CalibrationStage.VideoFinished;
    }

    /// <summary>
    /// Same search as AnyController but only for the Confirm action; CancelButton below does the
    /// same for Cancel.
    /// </summary>
    private PlayerControl ConfirmButton()
    {
        foreach (PlayerControl controllerState in GlobalVariables.Controllers.CurrentControllerStates)
        {
            if (controllerState.InCalibrator &&
                controllerState.RewiredPlayer.GetButtonDown((int) ActionIndex.Confirm))
            {
                return controllerState;
            }
        }

        return null;
    }
    private PlayerControl CancelButton()
    {
        foreach (PlayerControl controllerState in GlobalVariables.Controllers.CurrentControllerStates)
        {
            if (controllerState.InCalibrator &&
                controllerState.RewiredPlayer.GetButtonDown((int) ActionIndex.Cancel))
            {
                return controllerState;
            }
        }

        return null;
    }
     private void GoToAudioFinished()
    {
        startText.gameObject.SetActive(true);
        var latency = Mathf.CeilToInt((float) LatencyStatistics.MeanOffset(Samples) * 1000);
        startText.text = $"Audio Cal: {latency} ms\npress green to calibrate video, or red to try again!";
        // The stored value repeats the calculation behind the displayed text, so both match.
        GameOptions.AudioLatency.CurrentValue =
            Mathf.CeilToInt((float) LatencyStatistics.MeanOffset(Samples) * 1000);
        // Stops the click track so it does not continue into the waiting screen or the video pass.
        AudioSync.StopClicks();

        _state = CalibrationStage.AudioFinished;
    }
}
