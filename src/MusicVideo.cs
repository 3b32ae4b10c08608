/*
 * Plays a song's background video and hides the Image on this GameObject when one is found.
 * PrepareVideo gets a path from FindBackgroundVideo: a file named "video" in the song folder, or
 * else a looping entry from novocalUris. It then starts asynchronous preparation, and the play,
 * pause and seek methods do nothing until isPrepared is set. The shared _startTime, in seconds,
 * decides whether playback starts at once or after a coroutine delay. Pausing cancels any pending
 * delayed start, and a non-looping video deactivates the GameObject when it ends.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

using System.Collections;

public class MusicVideo : MonoBehaviour
{
    /// <summary>
    /// Assigned only when a path is found; every method that uses it is gated by isPrepared, which
    /// is set only after _vp exists.
    /// </summary>
    private VideoPlayer _vp;
    public bool isPrepared;
    public bool shouldLoop;
    private string _videoPath;
    public bool hasVideoSource;
    /// <summary>
    /// The song start time in milliseconds divided by 1000. For example, -2500 ms gives -2.5, so
    /// play waits 2.5 s; 1500 ms gives 1.5, the seek position after Play.
    /// </summary>
    private float _startTime;
    private Coroutine _playCoroutine;

    public bool isShowing = false;

    public void PrepareVideo()
    {
        if(GlobalVariables.Instance == null) return;
        _videoPath = FindBackgroundVideo();

        if(_videoPath != null)
        {
            // The Image stays visible as the background when no video path is found.
            this.GetComponent<Image>().enabled = false;
            _vp = this.GetComponent<VideoPlayer>();
        }

        if(_videoPath == null)
            return;

        hasVideoSource = true;
        _vp.url = _videoPath;
        _vp.isLooping = shouldLoop;
		
		// Subscribing before Prepare means a completion raised during or right after Prepare still
		// sets isPrepared.
		_vp.prepareCompleted += OnPrepareCompleted;
		_vp.Prepare();
		// A video already prepared with zero length counts as prepared but without a source, so
		// the play methods may still run.
		if(_vp.isPrepared && _vp.length == 0){
			isPrepared = true;
			hasVideoSource = false;
		}
		
		_vp.playOnAwake = false;
		// The end handler is attached only for non-looping videos; OnDestroy detaches it under the
		// same condition.
		if(!_vp.isLooping)
            _vp.loopPointReached += LoadedDataComplete;
    }

    private void OnDestroy() {
        if(!_vp)
            return;
       
        if(!_vp.isLooping)
            _vp.loopPointReached -= LoadedDataComplete;
        _vp.prepareCompleted -= OnPrepareCompleted;
    }
    public void PlayDelayed(bool isCombo = true)
    {
        if(!isPrepared)
            return;

        // A negative start means the video begins after the song, so Play is postponed by that
        // many seconds.
        if(_startTime < 0f)
        {
            _playCoroutine = StartCoroutine(DelayedPlay(_startTime));
            return;
        }
        
        _vp.Play();

        // With isCombo true, the video jumps to _startTime right after Play; otherwise it plays
        // from its current position.
        if(isCombo) _vp.time = _startTime;
        isShowing = false;
    }
    
    public void SeekRelativeFast(float offset)
    {
        if(!isPrepared || _vp.isLooping)
            return;

        // The offset is relative to the song start. For example, startTime 2000 ms with offset 0.5
        // seeks to 2.5 s. Looping fallback videos are not seeked.
        _startTime = GlobalVariables.Instance.CurrentSong.startTime / 1000f + offset; 
        _vp.time = _startTime;

    }

    public void PlayDelayedLong(bool isCombo = true)
    {
        if(!isPrepared)
            return;
        
        if(_startTime < 0f)
        {
            _playCoroutine = StartCoroutine(DelayedPlay(_startTime));
            return;
        }
        
        _vp.Play();

        if(isCombo) _vp.time = _startTime;
        isShowing = true;
    }

    public void PlayOrDelay(bool isCombo = true)
    {
        if(!isPrepared)
            return;

        if(_startTime < 0f)
        {
            _playCoroutine = StartCoroutine(DelayedPlay(_startTime));
            return;
        }

        _vp.Play();

        if(isCombo) _vp.time = _startTime;
        isShowing = true;
    }

    private string FindBackgroundVideo()
    {
        string backgroundVideo = null;
        if(GlobalVariables.Instance == null) return null;

        // Song-folder videos are searched only when the background option is on and the song is
        // neither encoded nor packaged.
        if (GameOptions._SongBackground && !GlobalVariables.Instance.CurrentSong.isEnc && !GlobalVariables.Instance.isPackagedSong)
        {
            try
            {
                string[] filePaths = ColorConverter.GetFiles(GlobalVariables.Instance.CurrentSong.folderPath,GlobalVariables.Instance.mediaTypes, SearchOption.AllDirectories);
                if (filePaths != null && filePaths.Length > 0 && GameOptions._SongVideo.IsPresetValue)
                    foreach (string path in filePaths)
                    {
                        // The name is lowercased, so "Video.mp4" also matches; the first match in
                        // the returned order wins.
                        string filename = Path.GetFileNameWithoutExtension(path).ToLowerInvariant();
                        if (filename == "video")
                        {
                            // _startTime is set only for a song video, so a fallback video keeps
                            // its previous value.
                            _startTime = (float)GlobalVariables.Instance.CurrentSong.startTime / 1000;
                            backgroundVideo = path;
                            break;
                        }
                    }


            }
            catch (Exception e)
            {
                Debug.LogError("Failed to load song video background.");
            }
        }

        // The fallback is used only when the override option differs from its preset and no song
        // video was found.
        if (!GameOptions._BackgroundOverride.IsPresetValue && backgroundVideo == null)
        {
            if (GameOptions._BackgroundOverride.CurrentValue == -1)
            {
                // The integer Random.Range excludes its maximum, so the index runs from 0 to
                // Length-1.
                backgroundVideo = GlobalVariables.Instance.novocalUris[UnityEngine.Random.Range(0, GlobalVariables.Instance.novocalUris.Length)];
            }
            else
            {
                backgroundVideo = GlobalVariables.Instance.novocalUris[GameOptions._BackgroundOverride.CurrentValue];
            }
            shouldLoop = true;
        }
        // File.Exists also rejects fallback entries that are not existing local files, returning
        // null so PrepareVideo keeps the Image.
        if (backgroundVideo == null || !File.Exists(backgroundVideo))
        {
            return null;
        }
        return backgroundVideo;
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
    private void LoadedDataComplete(VideoPlayer vp)
    {
        gameObject.SetActive(false);
    }

    public void PauseVideo()
    {
        if(!isPrepared)
            return;

        _vp.Pause();
        // Stopping the pending DelayedPlay keeps a paused video from starting when its delay ends.
        if(_playCoroutine != null)
            StopCoroutine(_playCoroutine);
    }     

    private IEnumerator DelayedPlay(float time)
    {
        // The time argument is negative, so its negation is the wait. For example, -2.5 waits 2.5
        // s.
        yield return new WaitForSeconds(-time);
        _vp.Play();
        isShowing = true;
    }     

    public void PauseBackground()
    {
        if(!isPrepared)
            return;

        _vp.Pause();
        if(_playCoroutine != null)
            StopCoroutine(_playCoroutine);
    }

    public void PauseLoop()
    {
        if(!isPrepared)
            return;

        _vp.Pause();
        if(_playCoroutine != null)
            StopCoroutine(_playCoroutine);
    }   

    public void ResumePlayback(bool isCombo = true)
    {
        // Resuming goes through PlayOrDelay, so a negative _startTime restarts the full delay
        // again.
        this.PlayOrDelay(isCombo);
    }

    private IEnumerator PlayImmediately(float time)
    {
        _vp.Play();
        isShowing = true;
        yield break;
    }

    public void PausePlayback()
    {
        if(!isPrepared)
            return;

        _vp.Pause();
        if(_playCoroutine != null)
            StopCoroutine(_playCoroutine);
    }  

    public void PauseAndStop()
    {
        if(!isPrepared)
            return;

        _vp.Pause();
        if(_playCoroutine != null)
            StopCoroutine(_playCoroutine);
    }        

    public void OnPrepareCompleted(VideoPlayer vp)
    {
        isPrepared = true;
    }

    public void SeekRelativeSlow(float time)
    {
        if(!isPrepared || _vp.isLooping)
            return;

        _startTime = GlobalVariables.Instance.CurrentSong.startTime / 1000f + time;
        _vp.time = _startTime;
    } 

    public void SeekRelativeMedium(float time)
    {
        if(!isPrepared || _vp.isLooping)
            return;

        _startTime = GlobalVariables.Instance.CurrentSong.startTime / 1000f + time;
        _vp.time = _startTime;

    } 

    public void RestartPlayback(bool isCombo = true)
    {
        this.PlayOrDelay(isCombo);
    }   

    public void SeekRelativeMs(float time)
    {
        if(!isPrepared || _vp.isLooping)
            return;

        _startTime = GlobalVariables.Instance.CurrentSong.startTime / 1000f + time;
        _vp.time = _startTime;
    }        
}
